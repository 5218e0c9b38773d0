/*
 * Builds a modal list with one radio button per input string. It keeps the list's SelectedIndex
 * and each radio's checked state in step and enables OK once a choice is made.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace licensing.ui.test
{
	public partial class LicenseRequestSelection : Window
	{
		public LicenseRequestSelection(IEnumerable<string> items)
		{
			InitializeComponent();

			licenseRequests.Items.Clear();
			// Pairs each string with its position, so each radio's handler sets the matching
			// index. For example, checking the third radio sets SelectedIndex to 2.
			foreach (var pair in items.Select((v, i) => new { value = v, index = i }))
			{
				var radio = new RadioButton() { Content = pair.value, Focusable = false };
				radio.Checked += (sender, args) =>
				{
					licenseRequests.SelectedIndex = pair.index;
					btnOK.IsEnabled = true;
				};
				licenseRequests.Items.Add(radio);
			}

			// Selecting a row with the keyboard or mouse checks its radio, which runs the handler
			// above. A negative index means the selection was cleared, so nothing is checked.
			licenseRequests.SelectionChanged += (sender, args) =>
			{
				if (licenseRequests.SelectedIndex < 0)
				{
					return;
				}
				(licenseRequests.Items[licenseRequests.SelectedIndex] as RadioButton).IsChecked = true;
			};

			Loaded += (sender, e) =>
			{
				MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			};
		}

		private void Select_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
