/*
 * Shows a fixed-size dialog with a thank-you note; Close returns DialogResult.OK, and as the
 * accept button, Enter does the same.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FieldSecurity
{
    /// <summary>
    /// The dialog that the donation link shows: a thank-you note and a button that closes it.
    /// </summary>
    public class Donate : Form
    {
        #region Constructor

        public Donate()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void InitializeComponent()
        {
            Label messageLabel = new Label();
            Button closeButton = new Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            messageLabel.Location = new Point(12, 12);
            messageLabel.Name = "messageLabel";
            messageLabel.Size = new Size(316, 60);
            messageLabel.Text = "Thank you for using this tool! If it really helps you, please consider a donation to its author, so that it can keep improving.";
            // 
            // closeButton
            // 
            closeButton.DialogResult = DialogResult.OK;
            closeButton.Location = new Point(253, 80);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(75, 25);
            closeButton.Text = "Close";
            // 
            // Donate
            // 
            this.AcceptButton = closeButton;
            this.ClientSize = new Size(340, 117);
            this.Controls.Add(messageLabel);
            this.Controls.Add(closeButton);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Donate";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Donate";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
