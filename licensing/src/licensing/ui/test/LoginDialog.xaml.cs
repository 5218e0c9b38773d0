using System.Windows;

namespace licensing.ui.test
{
	public partial class LoginDialog : Window
	{
		public LoginDialog()
		{
			InitializeComponent();

			// Typing can start at once in the e-mail box.
			Loaded += (sender, e) => email.Focus();
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
