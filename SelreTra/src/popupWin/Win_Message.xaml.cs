using System.Windows;

namespace SelreTra.popupWin
{
    /// <summary>
    /// A modal message box; type 1 is a notice closed by its one 确定 button.
    /// </summary>
    public partial class Win_Message : Window
    {
        public Win_Message(int type, string message)
        {
            InitializeComponent();
            txtMessage.Text = message;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
