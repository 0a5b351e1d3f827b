/*
 * Shows the assembly version on the about page and opens an email draft to the contact link's text
 * when that link is clicked.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows;
using Microsoft.Phone.Tasks;

namespace Globify
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();

            // The full name holds "Version=a.b.c.d" followed by a comma, so this takes the text
            // after the first '=' up to that comma.
            string assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split('=')[1].Split(',')[0];
            // Cutting at the last dot shows a.b.c.d as a.b.c.
            versionTB.Text = assemblyVersion.Substring(0, assemblyVersion.LastIndexOf('.'));
        }


        private void contactHL_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            emailComposeTask.To = contactHL.Content.ToString();
            emailComposeTask.Subject = "Support: Globify";
            emailComposeTask.Show();
        } 
    }
}
