/*
 * Builds and shows a modal, resizable message dialog in place of the standard message box. The
 * text sits in a read-only multiline box that fills the form, an optional system icon docks on the
 * left, and a right-to-left row of buttons docks at the bottom. Show gets the ordered button
 * results from GetResults and the icon from GetIcon, and makes one button per result. It returns
 * the DialogResult that closes the form, and the form is disposed before Show returns.
 */
namespace InternalMessageBox
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Message box that can be resized and whose text can be selected and copied
    /// </summary>
    public static class FlexibleMessageBox
    {
        /// <summary>
        /// Show a message in a resizable dialog
        /// </summary>
        /// <param name="text">Message, shown in a read-only box that scrolls when long</param>
        /// <param name="caption">Title of dialog</param>
        /// <param name="buttons">Buttons to show</param>
        /// <param name="icon">Icon to show</param>
        /// <returns>Result of the button pressed</returns>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (Form form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.Sizable;
                form.StartPosition = FormStartPosition.CenterScreen;
                // Only the starting size; the sizable border lets the user enlarge the dialog when
                // the text is long.
                form.ClientSize = new Size(520, 360);
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;

                TextBox textBox = new TextBox();
                textBox.Multiline = true;
                textBox.ReadOnly = true;
                textBox.ScrollBars = ScrollBars.Vertical;
                textBox.Text = text;
                textBox.Dock = DockStyle.Fill;
                // Added before the icon and button panel because docking lays out the last-added
                // control first, so the Fill box gets only the space the other two leave.
                form.Controls.Add(textBox);

                // GetIcon gives null for None and any other unlisted value, and then no picture
                // box is made.
                Icon systemIcon = GetIcon(icon);
                if (systemIcon != null)
                {
                    PictureBox pictureBox = new PictureBox();
                    pictureBox.Image = systemIcon.ToBitmap();
                    pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
                    pictureBox.Width = 48;
                    pictureBox.Dock = DockStyle.Left;
                    form.Controls.Add(pictureBox);
                }

                FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
                buttonPanel.FlowDirection = FlowDirection.RightToLeft;
                buttonPanel.Dock = DockStyle.Bottom;
                buttonPanel.Height = 36;
                form.Controls.Add(buttonPanel);

                // Added right to left, so the buttons read in the usual order.
                DialogResult[] results = GetResults(buttons);
                // Under a right-to-left flow the first button added sits rightmost. For OKCancel,
                // Cancel is added first and lands on the right, and OK goes to its left.
                for (int i = results.Length - 1; i >= 0; i--)
                {
                    Button button = new Button();
                    // The caption is the enum name, such as "OK" or "Yes", so it is not
                    // translated.
                    button.Text = results[i].ToString();
                    button.DialogResult = results[i];
                    buttonPanel.Controls.Add(button);
                    // Enter presses the first result of the array: OK, Yes, Abort or Retry.
                    if (i == 0)
                        form.AcceptButton = button;
                    // Escape maps to Cancel when there is one, or to the only button. YesNo and
                    // AbortRetryIgnore get no cancel button, so Escape does nothing for them.
                    if (results[i] == DialogResult.Cancel || results.Length == 1)
                        form.CancelButton = button;
                }

                // Closing the window from its title bar yields Cancel, even when no Cancel button
                // is shown.
                return form.ShowDialog();
            }
        }

        private static DialogResult[] GetResults(MessageBoxButtons buttons)
        {
            // Plain OK and any value not listed fall to the default, which has a single OK button.
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel:
                    return new[] { DialogResult.Retry, DialogResult.Cancel };
                default:
                    return new[] { DialogResult.OK };
            }
        }

        private static Icon GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return SystemIcons.Error;
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning;
                case MessageBoxIcon.Information:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }
    }
}
