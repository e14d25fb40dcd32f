/*
 * Window that sends the user's feedback by email. AddSettings stores a settings text and focuses
 * the message box. The Send button builds a message from the saved e-mail setting, the typed text
 * and, if the checkbox is ticked, the stored settings, then sends it over authenticated SMTP with
 * SSL. The window closes only after a successful send.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace OneCommander
{
    /// <summary>
    /// Interaction logic for WindowFeedback.xaml
    /// </summary>
    public partial class WindowFeedback : Window
    {
        private string sSettings;

        public WindowFeedback()
        {
            InitializeComponent();
            SizeToContent = SizeToContent.Height;
        }

        public void AddSettings(string s)
        {
            sSettings = s;
            FeedbackTextBox.Focus();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            string sMessage = FeedbackTextBox.Text;
            string sMail = Properties.Settings.Default.EMail;
         
            try
            {
                System.Net.Mail.MailMessage objeto_mail = new System.Net.Mail.MailMessage();
                objeto_mail.To.Add("support@filemanager.example");
                objeto_mail.Subject = "Help from OneCommander";
                objeto_mail.From = new System.Net.Mail.MailAddress("feedback.sender@mail.example");


                objeto_mail.Body = sMail + Environment.NewLine + sMessage + Environment.NewLine;
                // sSettings is still null if AddSettings was never called, and appending null to a
                // string adds nothing.
                if (sendsettingsCHK.IsChecked.Value)
                {
                    objeto_mail.Body += sSettings;
                }

                System.Net.Mail.SmtpClient clienteSmtp = new System.Net.Mail.SmtpClient("smtp.gmail.com", 587);
                clienteSmtp.Credentials = new System.Net.NetworkCredential("feedback.sender@mail.example", "SMTP_PASSWORD_PLACEHOLDER");
                clienteSmtp.EnableSsl = true;
                clienteSmtp.Send(objeto_mail);
                MessageBox.Show("Thank you for providing feedback to OneCommander");
                this.Close();
            }
            catch
            {
                // Any failure, whether in building the addresses or in sending, lands here. The
                // window stays open with the typed text so the user can send again.
                MessageBox.Show("Unfortunately, there was a problem connecting with OneCommander's mailserver, please try again");
            }
        }
    }
}
