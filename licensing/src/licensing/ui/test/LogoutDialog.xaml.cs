using System.Windows;

namespace licensing.ui.test
{
	public partial class LogoutDialog : Window
	{
		/// <summary>
		/// Enables the unlink option only when the license check reports a nonzero seat model.
		/// </summary>
		public LogoutDialog()
		{
			InitializeComponent();

			string messages = "";
			// The callbacks let the check ask for login, with this window as owner, and ask the
			// user to pick a license request.
			var (error, features) = Syverio.Licensing.CheckLicense(
				() => Syverio.LicensingUI.GetLoginInfo(this),
				Syverio.LicensingUI.GetLicenseRequestInfo,
				msg => { messages += msg; });
			unlinkSubscription.IsEnabled = features.seatModel != 0;
		}

		private void Logout_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
