/*
 * Handlers for the top panels. The small picture opens a mail message through a mailto link using
 * the registered mail handler. The link label shows the Donate form as a modal dialog owned by
 * this form, blocking until it closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using FieldSecurity.Helper;
using FieldSecurity.DataClasses;

namespace FieldSecurity
{
    public partial class FieldSecurity
    {
        #region Private Methods
        private void ConnectBox_Click(object sender, EventArgs e)
        {   
            Process.Start("mailto:sam.carter@mail.example");
        }

        private void label7_Click(object sender, EventArgs e)
        {

        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Donate dForm = new Donate();
            dForm.ShowDialog(this);
        } 
        #endregion

        private void FieldSecurityContextMenu_Opening(object sender, CancelEventArgs e)
        {

        }
    }
}
