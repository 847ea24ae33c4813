/*
 * Loads localized strings from a culture-specific .resx file through one cached instance that
 * GetLocalizationSupportInstance creates on first use. The public statics Culture, AssemblyName
 * and resourceFilePath are read only when that instance is constructed, so they must be set before
 * the first call or after CloseLocalizationInstance. Missing values fall back to en-US and to the
 * executing assembly's location and name. GetLocalizedString then scans the reader opened by the
 * constructor. CloseResources closes that reader, while CloseLocalizationInstance only drops the
 * cached instance.
 */
using System;
using System.Resources;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace WWInstaller
{
    public class LocalizationSupport
    {
        public static string Culture;
        public static string AssemblyName;
        public static string resourceFilePath;
        /// <summary>
        /// Static, so every instance shares one reader, and a later construction that finds a file
        /// replaces it.
        /// </summary>
        static ResXResourceReader rsxreader = null;
        IDictionaryEnumerator resourceDictionaryEnumerator;
        static LocalizationSupport localizationSupport;
     
        //Dynamic editor support
        ResXResourceSet resxSet;

        /// <summary>
        /// Private so that instances come only from GetLocalizationSupportInstance.
        /// </summary>
        private LocalizationSupport()
        {
            // Defaults are written back into the statics, so later instances reuse them unless
            // they are reset.
            if (string.IsNullOrEmpty(resourceFilePath))
            {
                resourceFilePath = Assembly.GetExecutingAssembly().Location;
            }

            if (string.IsNullOrEmpty(AssemblyName))
            {
                AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            }

            try
            {
                Trace.WriteLine("DirectoryName of resource file path " + Path.GetDirectoryName(resourceFilePath), TraceEventType.Information.ToString());
                Trace.WriteLine("Culture detail is " + Culture, TraceEventType.Information.ToString());
                Trace.WriteLine("AssemblyName is " + AssemblyName, TraceEventType.Information.ToString());

                /*
                    For fix 31643, when the local language is Japanese or other language, 
                    the LocalizationSupport class be constructor twice.
                    It will result to Exception when closes the reader.
                */
                if (string.IsNullOrEmpty(Culture))
                {
                    Culture = "en-US";
                }

                // resourceFilePath stays the base, so a later construction finds the same file.
                // Example: base C:\Setup\X.dll, AssemblyName X, culture ja-JP gives
                // C:\Setup\Lang\ja-JP\X.ja-JP.resx.
                string resxFilePath = Path.Combine(Path.GetDirectoryName(resourceFilePath), "Lang", Culture, AssemblyName + "." + Culture + ".resx");

                // When the file is missing, rsxreader keeps its previous value, which is null on
                // first construction, and lookups then return an empty string.
                if (File.Exists(Path.GetFullPath(resxFilePath)))
                {
                    rsxreader = new ResXResourceReader(resxFilePath);
                    resourceDictionaryEnumerator = rsxreader.GetEnumerator();
                }
                else
                {
                    Trace.WriteLine("Resource file path " + resxFilePath + " does not exists", TraceEventType.Warning.ToString());
                }
            }
            catch (Exception exception)
            {
                // The constructor never throws; a failure is only traced and the instance is still
                // returned.
                Trace.WriteLine("Exception caught while loading Resource file  " + resourceFilePath, TraceEventType.Warning.ToString());
                Trace.WriteLine("Exception:" + exception.Message, TraceEventType.Warning.ToString());
            }
        }

        public static LocalizationSupport GetLocalizationSupportInstance()
        {
            if (localizationSupport == null)
            {
                localizationSupport = new LocalizationSupport();
            }
            
            return localizationSupport;
        }

        //Called by the Dynamic Editor
        public ResXResourceSet GetResources(string pathToRexFile)
        {
            // Each call builds a new set from the given path, independent of Culture and of
            // rsxreader.
            resxSet = new ResXResourceSet(pathToRexFile);
            return resxSet;
        }

        //Called by the Dynamic Editor
        public string GetLocalizedString(string ResourceId)
        {
            string resourceString = string.Empty;

            try
            {
                /* 
                   For fix 31643, when the local language is Japanese or other language,
                   the LocalizationSupport class be constructor twice.
                   It will result to Exception when closes the reader.
                   Just reading value will be OK.
                */
                if (rsxreader != null)
                {
                    // Each lookup walks the entries from the start, and the first key equal under
                    // the culture-sensitive, case-sensitive comparison wins, so "Title" does not
                    // match "title".
                    foreach (DictionaryEntry de in rsxreader)
                    {
                        if (string.Compare(de.Key.ToString(), ResourceId) == 0)
                        {
                            resourceString = de.Value.ToString();
                            Trace.WriteLine("Got Localization string " + resourceString + " for key " + de.Key.ToString(), TraceEventType.Information.ToString());

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception caught in GetStringFromResx", TraceEventType.Warning.ToString());
                Trace.WriteLine("Exception Stack: " + ex.StackTrace);
            }
            
            // Empty when there is no reader, no matching key, or an exception.
            return resourceString;
        }

        public static void CloseLocalizationInstance()
        {
            if (localizationSupport != null)
            {
                // The next GetLocalizationSupportInstance call constructs afresh and reads the
                // current statics; the reader is not closed here.
                localizationSupport = null;
            }
        }

        public void CloseResources()
        {
            if (rsxreader != null)
            {
                // The field is not cleared, so later lookups still go through this closed reader.
                rsxreader.Close();
            }
        }
    }
}
