using FennoLix.http;
using System.Windows;

namespace SelreTra
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // InitializeComponent creates imgLogo, so it must run before the logo is set.
            InitializeComponent();
            this.Title = ConfigData.getBiddingTitle;
            this.Icon = ConfigData.getIcon;
            imgLogo.Source = ConfigData.getLogo;
        }
    }
}
