/*
 * Provides the provider's user-facing message texts from the resource set named after this class.
 * The nested Raw class returns each text unformatted, looked up through the shared ResourceManager
 * with the Culture override. The outer members either pass a text through or, when it takes
 * arguments, fill it with Format, which uses the same Culture. So one setting decides both which
 * language is chosen and how numbers in a message are written.
 */
#pragma warning disable 1591
using System.Resources;
using System.Globalization;

namespace Obrotro.GroupPolicy.PowerShellProvider.Resources
{
	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3463.22465")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal class Strings
	{
		/// <summary>
		/// Built on first use by the ResourceManager getter and kept for all later lookups.
		/// </summary>
		static ResourceManager _resourceManager;
		/// <summary>
		/// Null until assigned. With null, ResourceManager picks the thread's UI culture and
		/// string.Format uses the thread's current culture.
		/// </summary>
		static CultureInfo _culture;
		
		/// <summary>
		/// Private, so the class is used only through its static members.
		/// </summary>
		Strings()
		{
		}
		
		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static ResourceManager ResourceManager
		{
			get
			{
				// The manager is created on first access, and the temp local means the field is
				// assigned only after construction has finished.
				if (object.ReferenceEquals(_resourceManager, null))
				{
					// The base name is the namespace-qualified resource name, looked up in the
					// assembly that contains this class.
					var temp = new ResourceManager("Obrotro.GroupPolicy.PowerShellProvider.Resources.Strings", typeof(Strings).Assembly);
					_resourceManager = temp;
				}
				return _resourceManager;
			}
		}
		
		/// <summary>
		/// Overrides the current thread's CurrentUICulture property for all
		/// resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static CultureInfo Culture
		{
			get { return _culture; }
			set { _culture = value; }
		}
		
		/// <summary>
		/// Arguments fill the template's placeholders by position, so the first argument goes to
		/// {0}.
		/// </summary>
		public static string Format(string format, params object[] args)
		{
			return string.Format(Culture, format, args);
		}
		
		/// <summary>
		/// sourcePath fills {0} and destinationPath fills {1}.
		/// </summary>
		public static string ErrorCopyInvalidDestination(string sourcePath, string destinationPath)
		{
			return Format(Raw.ErrorCopyInvalidDestination, sourcePath, destinationPath);
		}

		public static string ErrorCopyDestinationExists(string destinationPath)
		{
			return Format(Raw.ErrorCopyDestinationExists, destinationPath);
		}

		public static string ErrorCopyInvalidFilterType(string filterType)
		{
			return Format(Raw.ErrorCopyInvalidFilterType, filterType);
		}

		/// <summary>
		/// sourcePhase fills {0} and destinationPhase fills {1}.
		/// </summary>
		public static string ErrorCopyInvalidPhase(string sourcePhase, string destinationPhase)
		{
			return Format(Raw.ErrorCopyInvalidPhase, sourcePhase, destinationPhase);
		}

		public static string CopyUninstalledSetting(string settingName)
		{
			return Format(Raw.CopyUninstalledSetting, settingName);
		}

		/// <summary>
		/// Properties without arguments return the raw text as stored and never pass through
		/// Format, so braces in these texts are not read as placeholders.
		/// </summary>
		public static string ErrorImaReadFailed
		{
			get
			{
				return Raw.ErrorImaReadFailed;
			}
		}

		public static string ErrorAmcNotInstalled
		{
			get
			{
				return Raw.ErrorAmcNotInstalled;
			}
		}

		public static string ErrorNewItemInvalidName
		{
			get
			{
				return Raw.ErrorNewItemInvalidName;
			}
		}

		public static string ErrorNewItemInvalidValueFilterSet
		{
			get
			{
				return Raw.ErrorNewItemInvalidValueFilterSet;
			}
		}

		public static string ErrorNewItemInvalidValueFilter
		{
			get
			{
				return Raw.ErrorNewItemInvalidValueFilter;
			}
		}

		public static string ErrorItemExists(string name)
		{
			return Format(Raw.ErrorItemExists, name);
		}

		/// <summary>
		/// typeList is passed as one already-joined string into {0}.
		/// </summary>
		public static string ErrorNewItemUnknownFilterType(string typeList)
		{
			return Format(Raw.ErrorNewItemUnknownFilterType, typeList);
		}

		public static string ErrorRemoveItemUnfiltered
		{
			get
			{
				return Raw.ErrorRemoveItemUnfiltered;
			}
		}

		public static string ErrorRenameItemUnfiltered
		{
			get
			{
				return Raw.ErrorRenameItemUnfiltered;
			}
		}

		public static string ErrorClearPropertyInvalid(string name)
		{
			return Format(Raw.ErrorClearPropertyInvalid, name);
		}

		public static string ErrorClearPropertyUnknown(string name)
		{
			return Format(Raw.ErrorClearPropertyUnknown, name);
		}

		public static string ErrorPropertyReadOnly(string name)
		{
			return Format(Raw.ErrorPropertyReadOnly, name);
		}

		public static string ErrorDriveNotFound(string name)
		{
			return Format(Raw.ErrorDriveNotFound, name);
		}

		public static string VerboseSaving
		{
			get
			{
				return Raw.VerboseSaving;
			}
		}

		/// <summary>
		/// The long is formatted with Culture, so digit grouping in the message follows that
		/// culture.
		/// </summary>
		public static string VerboseSavingFinished(long elapsedTime)
		{
			return Format(Raw.VerboseSavingFinished, elapsedTime);
		}

		/// <summary>
		/// Utilities.Convert supplies the rejected value, the enum's full type name and its
		/// comma-separated member names, in that order.
		/// </summary>
		public static string ErrorEnumConversionFailed(string userSuppliedValue, string enumTypeName, string enumValues)
		{
			return Format(Raw.ErrorEnumConversionFailed, userSuppliedValue, enumTypeName, enumValues);
		}

		/// <summary>
		/// Fills {0} with an enum type name.
		/// </summary>
		public static string Enumeration(string enumTypeName)
		{
			return Format(Raw.Enumeration, enumTypeName);
		}

		/// <summary>
		/// Raw templates with their placeholders left in place, for callers that format the text
		/// themselves or need it as it is stored.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3463.22465")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public class Raw
		{
			/// <summary>
			/// Private, so Raw has only static members.
			/// </summary>
			Raw()
			{
			}

		    public static string ErrorCopyInvalidDestination
		    {
		        get
		        {
		            // GetString falls back through parent cultures and returns null when the name
		            // is found in none of them.
		            return ResourceManager.GetString("ErrorCopyInvalidDestination", Culture);

		        }
		    }

		    public static string ErrorCopyDestinationExists
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorCopyDestinationExists", Culture);

		        }
		    }

		    public static string ErrorCopyInvalidFilterType
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorCopyInvalidFilterType", Culture);

		        }
		    }

		    public static string ErrorCopyInvalidPhase
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorCopyInvalidPhase", Culture);

		        }
		    }

		    public static string CopyUninstalledSetting
		    {
		        get
		        {
		            return ResourceManager.GetString("CopyUninstalledSetting", Culture);

		        }
		    }

		    public static string ErrorImaReadFailed
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorImaReadFailed", Culture);

		        }
		    }

		    public static string ErrorAmcNotInstalled
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorAmcNotInstalled", Culture);

		        }
		    }

		    public static string ErrorNewItemInvalidName
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorNewItemInvalidName", Culture);

		        }
		    }

		    public static string ErrorNewItemInvalidValueFilterSet
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorNewItemInvalidValueFilterSet", Culture);

		        }
		    }

		    public static string ErrorNewItemInvalidValueFilter
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorNewItemInvalidValueFilter", Culture);

		        }
		    }

		    public static string ErrorItemExists
		    {
		        get
		        {
		            // Template for ErrorItemExists, which fills {0} with the item name.
		            return ResourceManager.GetString("ErrorItemExists", Culture);

		        }
		    }

		    public static string ErrorNewItemUnknownFilterType
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorNewItemUnknownFilterType", Culture);

		        }
		    }

		    public static string ErrorRemoveItemUnfiltered
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorRemoveItemUnfiltered", Culture);

		        }
		    }

		    public static string ErrorRenameItemUnfiltered
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorRenameItemUnfiltered", Culture);

		        }
		    }

		    public static string ErrorClearPropertyInvalid
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorClearPropertyInvalid", Culture);

		        }
		    }

		    public static string ErrorClearPropertyUnknown
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorClearPropertyUnknown", Culture);

		        }
		    }

		    public static string ErrorPropertyReadOnly
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorPropertyReadOnly", Culture);

		        }
		    }

		    public static string ErrorDriveNotFound
		    {
		        get
		        {
		            return ResourceManager.GetString("ErrorDriveNotFound", Culture);

		        }
		    }

		    public static string VerboseSaving
		    {
		        get
		        {
		            return ResourceManager.GetString("VerboseSaving", Culture);

		        }
		    }

		    public static string VerboseSavingFinished
		    {
		        get
		        {
		            return ResourceManager.GetString("VerboseSavingFinished", Culture);

		        }
		    }

		    public static string ErrorEnumConversionFailed
		    {
		        get
		        {
		            // Template with three placeholders, filled by ErrorEnumConversionFailed.
		            return ResourceManager.GetString("ErrorEnumConversionFailed", Culture);

		        }
		    }

		    public static string Enumeration
		    {
		        get
		        {
		            return ResourceManager.GetString("Enumeration", Culture);

		        }
		    }
		}
	}
}
#pragma warning restore 1591
