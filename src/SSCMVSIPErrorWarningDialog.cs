/*
 * A modal message box with an error or warning icon and a button row chosen by SSCMButtonGroup.
 * Each button stores its own result in _result and closes the form with DialogResult.OK.
 * ShowMessageBox resets _result to Cancel before showing, so closing the window without a button
 * returns Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// A message box that also offers "Yes to all" and "No to all".
    /// </summary>
    public class SSCMVSIPErrorWarningDialog : Form
    {
        /// <summary>
        /// The result of the last button clicked. The dialog's own DialogResult is always OK and
        /// does not carry the choice.
        /// </summary>
        private SSCMMessageBoxResult _result = SSCMMessageBoxResult.Cancel;

        public SSCMVSIPErrorWarningDialog(string message, SSCMButtonGroup buttons, SSCMMessageIcon icon)
        {
            Text = "Surround SCM";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(460, 150);

            PictureBox picture = new PictureBox();
            // Any icon value other than Error shows the warning icon.
            picture.Image = (icon == SSCMMessageIcon.Error ? SystemIcons.Error : SystemIcons.Warning).ToBitmap();
            picture.SetBounds(12, 12, 32, 32);

            Label label = new Label();
            label.Text = message;
            label.SetBounds(56, 12, 392, 90);

            FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
            // With right-to-left flow, the first button added sits at the far right.
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Height = 40;

            Controls.Add(picture);
            Controls.Add(label);
            Controls.Add(buttonPanel);

            switch (buttons)
            {
                case SSCMButtonGroup.OK:
                    AddButtons(buttonPanel, SSCMMessageBoxResult.OK);
                    break;
                case SSCMButtonGroup.OKCancel:
                    AddButtons(buttonPanel, SSCMMessageBoxResult.OK, SSCMMessageBoxResult.Cancel);
                    break;
                case SSCMButtonGroup.YesNo:
                    AddButtons(buttonPanel, SSCMMessageBoxResult.Yes, SSCMMessageBoxResult.No);
                    break;
                case SSCMButtonGroup.YesNoCancel:
                    AddButtons(buttonPanel, SSCMMessageBoxResult.Yes, SSCMMessageBoxResult.No, SSCMMessageBoxResult.Cancel);
                    break;
                case SSCMButtonGroup.YesYesAllNoCancel:
                    AddButtons(buttonPanel, SSCMMessageBoxResult.Yes, SSCMMessageBoxResult.YesAll, SSCMMessageBoxResult.No, SSCMMessageBoxResult.Cancel);
                    break;
                default:
                    // Any group value not listed above gets all five buttons.
                    AddButtons(buttonPanel, SSCMMessageBoxResult.Yes, SSCMMessageBoxResult.YesAll, SSCMMessageBoxResult.No, SSCMMessageBoxResult.NoAll, SSCMMessageBoxResult.Cancel);
                    break;
            }
        }

        /// <summary>
        /// Adds one button for each result, in reading order.
        /// </summary>
        private void AddButtons(FlowLayoutPanel panel, params SSCMMessageBoxResult[] results)
        {
            // Adding the buttons in reverse order to a right-to-left panel leaves results[0] at
            // the far left. For example, YesNo adds No first, at the right, and then Yes to its
            // left.
            for (int i = results.Length - 1; i >= 0; i--)
            {
                SSCMMessageBoxResult result = results[i];
                Button button = new Button();
                button.Text = ButtonText(result);
                // The lambda captures the per-iteration local result, so each button reports its
                // own value and not the loop's last one.
                button.Click += delegate(object sender, EventArgs e)
                {
                    _result = result;
                    DialogResult = DialogResult.OK;
                };
                panel.Controls.Add(button);

                // The first result, such as OK or Yes, becomes the button that Enter presses.
                if (i == 0)
                {
                    AcceptButton = button;
                }
            }
        }

        private static string ButtonText(SSCMMessageBoxResult result)
        {
            switch (result)
            {
                case SSCMMessageBoxResult.YesAll:
                    return "Yes to All";
                case SSCMMessageBoxResult.NoAll:
                    return "No to All";
                default:
                    // Other results use the enum name as their text, such as "OK" or "Cancel".
                    return result.ToString();
            }
        }

        /// <summary>
        /// Shows the message and returns the button the user chose; closing the window is Cancel.
        /// </summary>
        public SSCMMessageBoxResult ShowMessageBox()
        {
            // The reset keeps a reused dialog from returning the previous click when the window is
            // closed without a button.
            _result = SSCMMessageBoxResult.Cancel;
            ShowDialog();
            return _result;
        }
    }
}
