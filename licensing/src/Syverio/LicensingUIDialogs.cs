/*
 * Wraps the licensing dialogs in static calls that show each one modally and turn its controls
 * into a plain result object, or into null when the user backs out. The login, logout and update
 * dialogs each have two overloads. One takes a WinForms owner, whose native handle is assigned to
 * the WPF dialog. The other takes a WPF owner, which is set directly. Results are read from the
 * dialog controls only after ShowDialog returns. GetLicenseRequestInfo maps the dialog's selected
 * index back onto the list it was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;

namespace Syverio
{
	public class UpdateNotificationSettings
	{
		/// <summary>
		/// True only when the update dialog's checkbox was checked; an unchecked or indeterminate
		/// box gives false.
		/// </summary>
		public bool dontNotify;
	}

	public class LicensingUI
	{
		/// <summary>
		/// Ties a WPF window to a WinForms owner through the owner's native window handle, because
		/// a WinForms window cannot be assigned to Window.Owner.
		/// </summary>
		static void setOwnerFor(System.Windows.Window window, System.Windows.Forms.IWin32Window owner)
		{
			var interop = new WindowInteropHelper(window);
			interop.Owner = owner.Handle;
		}

		public static LoginInfo GetLoginInfo(System.Windows.Forms.IWin32Window owner)
		{
			var dialog = new licensing.ui.test.LoginDialog();
			setOwnerFor(dialog, owner);

			var result = dialog.ShowDialog();
			// WPF's ShowDialog returns false when the window closes without DialogResult being set
			// to true, so closing or cancelling returns null here.
			if (!result == true)
			{
				return null;
			}

			var info = new LoginInfo();
			// The email is trimmed of surrounding whitespace, but the password is kept exactly as
			// typed.
			info.email = dialog.email.Text.Trim();
			info.password = dialog.password.Password;
			info.writeCache = dialog.writeCache.IsChecked == true;

			return info;
		}


		public static LoginInfo GetLoginInfo(System.Windows.Window owner)
		{
			var dialog = new licensing.ui.test.LoginDialog();
			dialog.Owner = owner;

			var result = dialog.ShowDialog();
			if (!result == true)
			{
				return null;
			}

			var info = new LoginInfo();
			info.email = dialog.email.Text.Trim();
			info.password = dialog.password.Password;
			info.writeCache = dialog.writeCache.IsChecked == true;

			return info;
		}

		/// <summary>
		/// Building a LogoutDialog runs a license check in its constructor, and that check can open
		/// the login dialog before this dialog appears.
		/// </summary>
		public static LogoutInfo GetLogoutInfo(System.Windows.Forms.IWin32Window owner)
		{
			var dialog = new licensing.ui.test.LogoutDialog();
			setOwnerFor(dialog, owner);

			var result = dialog.ShowDialog();
			if (!result == true)
			{
				return null;
			}

			var info = new LogoutInfo();
			info.unlinkSubscription = dialog.unlinkSubscription.IsChecked == true;

			return info;
		}

		public static LogoutInfo GetLogoutInfo(System.Windows.Window owner)
		{
			var dialog = new licensing.ui.test.LogoutDialog();
			dialog.Owner = owner;

			var result = dialog.ShowDialog();
			if (!result == true)
			{
				return null;
			}

			var info = new LogoutInfo();
			info.unlinkSubscription = dialog.unlinkSubscription.IsChecked == true;

			return info;
		}

		/// <summary>
		/// No owner is set here. The dialog lists the requests' messages in list order, so its
		/// selected index picks the matching id. For example, choosing the second message returns
		/// licenseRequests[1].id.
		/// </summary>
		public static LicenseRequestInfo GetLicenseRequestInfo(IList<LicenseRequest> licenseRequests)
		{
			var dialog = new licensing.ui.test.LicenseRequestSelection(licenseRequests.Select(x => x.message));

			var result = dialog.ShowDialog();
			if (!result == true)
			{
				return null;
			}

			// The dialog can still report -1 after OK, so null is returned instead of indexing the
			// list with a negative value.
			if (dialog.licenseRequests.SelectedIndex < 0)
			{
				return null;
			}

			return new LicenseRequestInfo()
			{
				requestId = licenseRequests[dialog.licenseRequests.SelectedIndex].id
			};
		}

		public static UpdateNotificationSettings ShowUpdateDialog(Update update, System.Windows.Forms.IWin32Window owner)
		{
			var dialog = new licensing.ui.test.UpdateDialog(update);
			setOwnerFor(dialog, owner);
			// Only an explicit true from ShowDialog goes on to build settings. Any other result
			// returns null.
			if (!(dialog.ShowDialog() == true))
			{
				return null;
			}

			return new UpdateNotificationSettings()
			{
				dontNotify = dialog.dontNotify.IsChecked == true
			};
		}

		public static UpdateNotificationSettings ShowUpdateDialog(Update update, System.Windows.Window owner)
		{
			var dialog = new licensing.ui.test.UpdateDialog(update);
			dialog.Owner = owner;
			if (!(dialog.ShowDialog() == true))
			{
				return null;
			}

			return new UpdateNotificationSettings()
			{
				dontNotify = dialog.dontNotify.IsChecked == true
			};
		}
	}
}
