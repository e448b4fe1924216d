/*
 * Builds a status bar user control whose constructor merges a theme dictionary into its resources
 * and then loads its XAML. The first .xaml file in a Theme folder beside the executing assembly is
 * merged; with no such folder, or an empty one, resources are cleared and the embedded standard
 * theme is used. Any exception here is swallowed, so the control still initializes.
 */
namespace DTMFSx400HART.Ui.View
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FdtStatusBar.xaml
    /// </summary>
    public partial class FdtStatusBar : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the FdtStatusBar class.
        /// </summary>
        public FdtStatusBar()
        {
            try
            {
                string[] InFile;
                string filePath = string.Empty;
                ResourceDictionary resourceFile = new ResourceDictionary();
                string localPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (Directory.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Theme")) == true)
                {
                    InFile = Directory.GetFiles($"{localPath}\\Theme\\");
                    if (InFile.Count() != 0)
                    {
                        // The extension match is case-sensitive, so a file ending in ".XAML" is
                        // skipped, and FirstOrDefault gives null when nothing matches.
                        filePath = InFile.Where(package => Path.GetExtension(package).Equals(".xaml")).FirstOrDefault();
                        // If the folder holds files but none is .xaml, nothing is merged and the
                        // standard theme is not applied either.
                        if (string.IsNullOrEmpty(filePath) == false)
                        {
                            this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(filePath, UriKind.Absolute) });
                        }
                    }
                    else
                    {
                        this.Resources.Clear();
                        this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/DTMFSx400HART.Ui;Component/Theme/StandardTheme.xaml") });
                    }   
                }
                else
                {
                    this.Resources.Clear();
                    this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/DTMFSx400HART.Ui;Component/Theme/StandardTheme.xaml") });
                }
            }
            catch (Exception)
            {
            }

            this.InitializeComponent();
        }
    }
}
