/*
 * Runs a fixed sequence of actions in order and reports progress to bound views through
 * property-change notifications. Text, IconId and IsActive live in a property bag whose change
 * events are forwarded as this object's own. Start moves IconId from executing to success or
 * failure, and CancelRequested is checked before each action.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Obrotro.GarbeVio.Tools.Images;
using Obrotro.GarbeVio.Tools.PresentationModel.Collections;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    public class CommitAction : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only after each action was successfully executed (without cancellation).
        /// </summary>
        public event EventHandler TaskCompleted;

        private readonly ConcurrentPropertyBag _propertyBag = new ConcurrentPropertyBag();

        public Action[] Tasks
        {
            get; private set;
        }

        public CommitAction(string text, params Action[] tasks)
        {
            _propertyBag.PropertyChanged += (s, e) => OnPropertyChanged(e.PropertyName);

            Text = text;
            Tasks = tasks;
        }

        public Enum IconId
        {
            get { return Get<Enum>("IconId"); }
            set { Set("IconId", value); }
        }

        public bool IsActive
        {
            get { return Get<bool>("IsActive"); }
            set { Set("IsActive", value); }
        }

        public string Text
        {
            get { return Get<string>("Text"); }
            set { Set("Text", value); }
        }

        public bool CancelRequested { get; set; }

        public void Start()
        {
            IsActive = true;
            IconId = ImageId.Executing;

            try
            {
                foreach (var task in Tasks)
                {
                    // Cancellation is seen only between actions, so a running action finishes; the
                    // rest are skipped and the result shows as Failure.
                    if (CancelRequested)
                    {
                        IconId = ImageId.Failure;
                        return;
                    }

                    task();
                    // Raised once per finished action, e.g. three times for a full run of three.
                    OnTaskCompleted();
                }

                // An empty Tasks array comes straight here and counts as success.
                IconId = ImageId.Success;
            }
            catch
            {
                IconId = ImageId.Failure;
                // The exception still propagates after failure is marked; finally then clears
                // IsActive on every exit, the cancel return included.
                throw;
            }
            finally
            {
                IsActive = false;
            }
        }

        private bool Set<T>(string name, T value)
        {
            return _propertyBag.Set(name, value);
        }
        private T Get<T>(string name)
        {
            return _propertyBag.Get<T>(name);
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The local copy stops a handler removed after the null check from causing a call on
            // null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnTaskCompleted()
        {
            var handler = TaskCompleted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
