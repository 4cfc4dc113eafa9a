/*
 * Holds the add-in's per-user preferences as typed properties over ApplicationSettingsBase, which
 * keeps each value in a keyed store that is read and written through the string indexer. Each
 * property name matches its indexer key exactly. The DefaultSettingValue text is converted to the
 * property's type when a value is read with no saved one, so "True" becomes a bool and "6" a
 * double. Changes stay in memory until Save is called on the instance, which writes user-scoped
 * values to the current user's configuration. Code reaches the store only through Default, the
 * single synchronized instance.
 */
namespace Dralelin.Properties
{
    /// <summary>
    /// The add-in's user settings, saved per user by the default settings provider.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so that indexer reads and writes from several
        /// threads are serialized. The static initializer runs once, so every caller shares this
        /// one wrapped object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Returns the shared instance, so a value set through it is seen by every later reader in
        /// the process, whether or not Save has been called yet.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// An empty default means no path until the user sets one; nothing in this class checks
        /// that a stored path is set or exists.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string userPostBlockLib
        {
            get
            {
                // The indexer returns the object held for this exact key, and the cast requires
                // that object to be a string.
                return ((string)(this["userPostBlockLib"]));
            }
            set
            {
                this["userPostBlockLib"] = value;
            }
        }

        /// <summary>
        /// Empty by default like the other path settings, and stored as plain text with no checking
        /// here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string userCustomGuide
        {
            get
            {
                return ((string)(this["userCustomGuide"]));
            }
            set
            {
                this["userCustomGuide"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string userPanelBlockFolder
        {
            get
            {
                return ((string)(this["userPanelBlockFolder"]));
            }
            set
            {
                this["userPanelBlockFolder"] = value;
            }
        }

        /// <summary>
        /// SignAssembly.XMLSave combines this value with the assembly name plus ".xml" to get the
        /// file it writes, so this is the folder that saved assemblies go to.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string userBrowse
        {
            get
            {
                return ((string)(this["userBrowse"]));
            }
            set
            {
                this["userBrowse"] = value;
            }
        }

        /// <summary>
        /// The default text "True" is converted to a bool on first read, so this flag is on until
        /// the user turns it off and the change is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool updateCellPaths
        {
            get
            {
                // An unboxing cast: the stored object must be a boxed bool, or the cast throws
                // InvalidCastException here.
                return ((bool)(this["updateCellPaths"]));
            }
            set
            {
                this["updateCellPaths"] = value;
            }
        }

        /// <summary>
        /// Kept as text ("Top") rather than an enum, so any string can be stored and nothing here
        /// limits it to valid choices.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Top")]
        public string userTabAlignment
        {
            get
            {
                return ((string)(this["userTabAlignment"]));
            }
            set
            {
                this["userTabAlignment"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool userConnectOnPlace
        {
            get
            {
                return ((bool)(this["userConnectOnPlace"]));
            }
            set
            {
                this["userConnectOnPlace"] = value;
            }
        }

        /// <summary>
        /// Declared as a string although its default "1" looks numeric, while userZoom below, with
        /// the same default, is a double; the two are converted and cast differently and cannot be
        /// swapped.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public string userZoomView
        {
            get
            {
                return ((string)(this["userZoomView"]));
            }
            set
            {
                this["userZoomView"] = value;
            }
        }

        /// <summary>
        /// Read back as a double; its default text "1" converts to 1.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double userZoom
        {
            get
            {
                return ((double)(this["userZoom"]));
            }
            set
            {
                this["userZoom"] = value;
            }
        }

        /// <summary>
        /// The only flag here that defaults to false; updateCellPaths, userConnectOnPlace and
        /// userHighlight all default to true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool userZoomUsed
        {
            get
            {
                return ((bool)(this["userZoomUsed"]));
            }
            set
            {
                this["userZoomUsed"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool userHighlight
        {
            get
            {
                return ((bool)(this["userHighlight"]));
            }
            set
            {
                this["userHighlight"] = value;
            }
        }

        /// <summary>
        /// The default prefix is the single letter "A", stored as text.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("A")]
        public string userAssemblyNamePrefix
        {
            get
            {
                return ((string)(this["userAssemblyNamePrefix"]));
            }
            set
            {
                this["userAssemblyNamePrefix"] = value;
            }
        }

        /// <summary>
        /// Held as text ("Name"); this class places no limit on which sort keys can be stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Name")]
        public string userSorting
        {
            get
            {
                return ((string)(this["userSorting"]));
            }
            set
            {
                this["userSorting"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Center")]
        public string userJustification
        {
            get
            {
                return ((string)(this["userJustification"]));
            }
            set
            {
                this["userJustification"] = value;
            }
        }

        /// <summary>
        /// The three layout spacings are doubles with defaults 6, 6 and 12, so by default the
        /// front-to-back spacing is twice each of the other two.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6")]
        public double userAssemblyLayoutSpacingVertical
        {
            get
            {
                return ((double)(this["userAssemblyLayoutSpacingVertical"]));
            }
            set
            {
                this["userAssemblyLayoutSpacingVertical"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6")]
        public double userAssemblyLayoutSpacingHorizontal
        {
            get
            {
                return ((double)(this["userAssemblyLayoutSpacingHorizontal"]));
            }
            set
            {
                this["userAssemblyLayoutSpacingHorizontal"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public double userAssemblyLayoutSpacingFrontBack
        {
            get
            {
                return ((double)(this["userAssemblyLayoutSpacingFrontBack"]));
            }
            set
            {
                this["userAssemblyLayoutSpacingFrontBack"] = value;
            }
        }

        /// <summary>
        /// A double with default 0; this class does not limit or normalize its range.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double userAngle
        {
            get
            {
                return ((double)(this["userAngle"]));
            }
            set
            {
                this["userAngle"] = value;
            }
        }

        /// <summary>
        /// Held as the text "Relative"; the value is passed on unchanged to whatever reads it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Relative")]
        public string userRotation
        {
            get
            {
                return ((string)(this["userRotation"]));
            }
            set
            {
                this["userRotation"] = value;
            }
        }

        /// <summary>
        /// The layer name is stored as given; nothing here checks that a layer of that name exists
        /// in a drawing.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sign Jig")]
        public string userLabelJigLayer
        {
            get
            {
                return ((string)(this["userLabelJigLayer"]));
            }
            set
            {
                this["userLabelJigLayer"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sign Connectors")]
        public string userConnectorLayer
        {
            get
            {
                return ((string)(this["userConnectorLayer"]));
            }
            set
            {
                this["userConnectorLayer"] = value;
            }
        }

        /// <summary>
        /// Held as the text "0.00" rather than as a count of decimal places, and callers receive
        /// that string unchanged.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.00")]
        public string userStationPrecision
        {
            get
            {
                return ((string)(this["userStationPrecision"]));
            }
            set
            {
                this["userStationPrecision"] = value;
            }
        }

        /// <summary>
        /// Four label settings (this text style and three layers) share the default "Sign Labels"
        /// but are stored under separate keys, so changing one leaves the others alone.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sign Labels")]
        public string userLabelTextStyle
        {
            get
            {
                return ((string)(this["userLabelTextStyle"]));
            }
            set
            {
                this["userLabelTextStyle"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sign Labels")]
        public string userLabelPanelLayer
        {
            get
            {
                return ((string)(this["userLabelPanelLayer"]));
            }
            set
            {
                this["userLabelPanelLayer"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sign Labels")]
        public string userLabelPostLayer
        {
            get
            {
                return ((string)(this["userLabelPostLayer"]));
            }
            set
            {
                this["userLabelPostLayer"] = value;
            }
        }

        /// <summary>
        /// The last of the label layer settings. Like the others, it keeps its default until the
        /// user changes it and Save is called.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sign Labels")]
        public string userLabelPostCountLayer
        {
            get
            {
                return ((string)(this["userLabelPostCountLayer"]));
            }
            set
            {
                this["userLabelPostCountLayer"] = value;
            }
        }
    }
}
