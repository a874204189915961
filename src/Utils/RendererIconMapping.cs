/*
 * Chooses an icon for a renderer from its model name and number. The static constructor reads an
 * embedded RendererIconMapping.xml once into a list of wildcard patterns and a default image;
 * GetImage returns the icon of the first entry whose name and number patterns both match, else the
 * default.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DMCStack.Utils;
using System.Xml.Schema;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;

namespace DMCStack.Utils
{
    public class RendererIconMapping
    {
        private static BitmapImage defaultImage;
        private static List<RendererIcon> Mappings;

        static RendererIconMapping()
        {
            Mappings = new List<RendererIcon>();
            LoadSettings();
        }

        private static void LoadSettings()
        {
            XmlReader r = null;
            defaultImage = new BitmapImage(new Uri("pack://application:,,,/Resources/TV_Icon.png"));
            try
            {
                // A read error is logged at DEBUG and stops loading, keeping the entries read so
                // far and whichever default image was last set.
                r = new XmlTextReader(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/RendererIconMapping.xml")).Stream);
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.Element)
                    {
                        switch (r.Name)
                        {
                            case "Renderers":
                                defaultImage = new BitmapImage(new Uri(r.GetAttribute("defaultIcon")));
                                break;
                            case "Renderer":
                                Mappings.Add(new RendererIcon()
                                {
                                    ModelName = r.GetAttribute("modelName"),
                                    ModelNumber = r.GetAttribute("modelNumber"),
                                    Icon = r.GetAttribute("icon")
                                });
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.Instance.Log(LogLevel.DEBUG, ex);
            }
            finally
            {
                if (r != null)
                    r.Close();
            }
        }

        public static BitmapImage GetImage(string modelName, string modelNumber)
        {
            // Entries are tried in file order; each needs both modelName and modelNumber, since a
            // null pattern throws in MatchString.
            foreach (RendererIcon rm in Mappings.FindAll(rm => MatchString(modelName, rm.ModelName)))
            {
                if (MatchString(modelNumber, rm.ModelNumber))
                    return new BitmapImage(new Uri(rm.Icon));
            }

            return defaultImage;
        }

        private static bool MatchString(string s, string pattern)
        {
            // Backslashes are escaped first so the ones added for parentheses aren't doubled; '*'
            // and '?' become '.*' and '.', other regex characters keep their meaning, and the
            // match is unanchored and case-insensitive, so "tv*" matches "Smart TV 42".
            pattern = pattern.Replace(@"\", @"\\");
            pattern = pattern.Replace("(", @"\(");
            pattern = pattern.Replace(")", @"\)");
            pattern = pattern.Replace("*", ".*");
            pattern = pattern.Replace("?", ".");

            return Regex.IsMatch(s, pattern, RegexOptions.IgnoreCase);
        }
    }
}
