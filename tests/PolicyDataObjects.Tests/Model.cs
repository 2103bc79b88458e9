using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PolicyDataObjects.Tests
{
    /// <summary>
    /// Sets a setting's properties as the model and the provider do: by reflection, State converted from
    /// the model's number (NotConfigured 0, Enabled 1, Disabled 2) into the setting's own enum.
    /// </summary>
    internal static class Model
    {
        public static void SetState(object setting, int modelState)
        {
            PropertyInfo state = setting.GetType().GetProperty("State");
            state.SetValue(setting, Enum.ToObject(state.PropertyType, modelState), null);
        }

        public static void SetValue(object setting, object value)
        {
            try
            {
                setting.GetType().GetProperty("Value").SetValue(setting, value, null);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        public static object GetValue(object setting)
        {
            return setting.GetType().GetProperty("Value").GetValue(setting, null);
        }

        /// <summary>
        /// The lowest and highest accepted values are kept; one step beyond either throws the
        /// resource message and leaves the value before.
        /// </summary>
        public static void AssertRange(Type settingType, int min, int? max, string message)
        {
            object setting = Activator.CreateInstance(settingType);
            foreach (int accepted in new[] { min, max ?? int.MaxValue })
            {
                SetValue(setting, accepted);
                Xunit.Assert.Equal(accepted, GetValue(setting));
            }
            var rejected = max.HasValue ? new[] { min - 1, max.Value + 1 } : new[] { min - 1 };
            foreach (int value in rejected)
            {
                var ex = Xunit.Assert.Throws<InvalidOperationException>(() => SetValue(setting, value));
                Xunit.Assert.Equal(message, ex.Message);
                Xunit.Assert.Equal(max ?? int.MaxValue, GetValue(setting));
            }
        }
    }
}
