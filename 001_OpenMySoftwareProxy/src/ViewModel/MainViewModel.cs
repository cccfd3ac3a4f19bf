using System.ComponentModel;
using System.Windows;
using OpenMySoftwareProxy.Service;

namespace OpenMySoftwareProxy.ViewModel
{
    /// <summary>
    /// Supplies the dialog's description text: PageType 1 picks one string, any other value picks
    /// the other.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private int pageType;

        private readonly LocalizationService locService;

        public MainViewModel()
        {
            // Needs App.InitializeComponent to have run first, otherwise this lookup yields null.
            locService = Application.Current.Resources["LocService"] as LocalizationService;
            locService.PropertyChanged += LocService_PropertyChanged;
        }

        /// <summary>
        /// A culture switch changes the looked-up text without touching PageType, so DescriptionKey
        /// is raised again here.
        /// </summary>
        private void LocService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "CurrentCulture")
            {
                OnPropertyChanged(nameof(DescriptionKey));
            }
        }

        public void Initialize(int pageType, AppTag appTag)
        {
            PageType = pageType;
            AppTag = appTag;
        }

        public int PageType
        {
            get => pageType;
            set
            {
                SetProperty(ref pageType, value);
                // DescriptionKey depends on PageType, so it is raised even when SetProperty saw no
                // change.
                OnPropertyChanged(nameof(DescriptionKey));
            }
        }

        public AppTag AppTag { get; set; }

        public string DescriptionKey
        {
            get
            {
                if (PageType == 1)
                {
                    return locService["MainWindow.TbDescription.Text.LID"];
                }
                else
                {
                    return locService["MainWindow.TbDescription.Text.McAfee"];
                }
            }
        }
    }
}
