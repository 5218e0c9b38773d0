/*
 * Shows an update's changelog as one paragraph. Its download button opens the update link only
 * when the link is http or https, and otherwise shows an error message. Escape closes the window,
 * and OK sets DialogResult to true.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace licensing.ui.test
{
	public partial class UpdateDialog : Window
	{
		public UpdateDialog(Syverio.Update update)
		{
			InitializeComponent();

			// Closing without setting DialogResult makes ShowDialog return false, so callers treat
			// Escape as a cancel.
			PreviewKeyDown += (s, e) =>
			{
				if (e.Key == Key.Escape)
				{
					Close();
				}
			};

			changelog.Document.Blocks.Clear();
			changelog.Document.Blocks.Add(new Paragraph(new Run(update.changelog)));

			download.Click += (a, b) =>
			{
				try
				{
					var uri = new Uri(update.link);
					// Links with other schemes are rejected through the same catch as malformed
					// links, so both show one message.
					if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
					{
						throw new UriFormatException();
					}
					Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
				}
				catch (Exception)
				{
					MessageBox.Show("Unable to navigate to '" + update.link + "'");
				}
			};
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
