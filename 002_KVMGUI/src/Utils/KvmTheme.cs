/*
 * Keeps the selectable color themes in a lazily built static list, stores the chosen theme's name
 * in an XML settings file, and merges the matching resource dictionary into the application. Load
 * reads the file and applies the theme; Save writes the current selection back. Only Name is
 * serialized, so a loaded theme is matched by name against the built-in list to recover its Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

using	System.Windows;

namespace KVM.GUI.Utils
{
	public class KvmTheme {

        public const string C_THEME_FILENAME = "theme.xml";

		private string _name;
		private string _key;

        private static List<KvmTheme> _themes;
        private static KvmTheme _selectedtheme;

        public KvmTheme()
        {
        }

        private KvmTheme(string name, string key) {
			Name = name;
			Key = key;
		}

		public string Name {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}

		/// <summary>
		/// Key names the application resource that holds the theme's ResourceDictionary, and it is
		/// not written to the file.
		/// </summary>
		[XmlIgnore()]
		public string Key {
			get {
				return _key;
			}
			private set {
				_key = value;
			}
		}

		public static void Load() {

            try
            {
				XmlSerializer serializer = new XmlSerializer(typeof(KvmTheme));
				using (StreamReader reader = new StreamReader(KVM.Protocol.GlobalSettings.GetSettingsFilePath(C_THEME_FILENAME)))
					SelectedTheme = serializer.Deserialize(reader) as KvmTheme;

            }
            catch { }

			// Any read or parse failure is swallowed, leaving SelectedTheme at its earlier value
			// or, if there is none, the first theme (Blue).
			if (Application.Current.Resources.Contains(SelectedTheme.Key)) {
				Application.Current.Resources.MergedDictionaries.Add(Application.Current.Resources[SelectedTheme.Key] as ResourceDictionary);
			}
        }

		public static void Save() {
            try
            {
                
                XmlSerializer serializer = new XmlSerializer(typeof(KvmTheme));
                using (StreamWriter writer = new StreamWriter(KVM.Protocol.GlobalSettings.GetSettingsFilePath(C_THEME_FILENAME)))
                    serializer.Serialize(writer, SelectedTheme);
            }
            catch (Exception)
            {
            }
        }

		public static KvmTheme SelectedTheme {
			get {
				if (_selectedtheme == null) {
					_selectedtheme = Themes.First();
				}
				return _selectedtheme;
			}
			set {
				// An unknown name leaves the selection unchanged.
				if (Themes.Any(t => t.Name == value.Name))
				{
					_selectedtheme = Themes.First(t => t.Name == value.Name);
				}
			}
		}

		public static List<KvmTheme> Themes {
			get {
            	if (_themes == null) {
                	_themes = new List<KvmTheme>() {
                    	new KvmTheme("Blue", "BlueColorTheme"),
                    	new KvmTheme("Orange", "OrangeColorTheme")
                	};
            	}
            	// Returns a copy of the list, so callers cannot add or remove themes; the theme
            	// objects themselves are shared.
            	return new List<KvmTheme>(_themes);
			}
		}
    }
}
