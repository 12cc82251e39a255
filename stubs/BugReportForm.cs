// Stand-in for the bug report dialog of the maker's BugReporting library (not available here):
// it shows what a report would hold (title, exception, description, priorities, filters,
// settings, versions) and sends nothing.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BugReporting
{
    public class BugReportForm : Form
    {
        public BugReportForm(string title, Exception exception, string description,
            Func<string[]> priorityNames, Func<string[]> filterNames, Func<string> settings,
            int applicationVersion, string installerUrl, string agentVersionUrl, string otherInfo)
        {
            Text = "Report - " + title;
            ClientSize = new Size(520, 360);
            Controls.Add(new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill,
                Text = string.Join(Environment.NewLine, new[]
                {
                    description, exception == null ? null : exception.ToString(),
                    "Version: " + applicationVersion, otherInfo
                })
            });
        }
    }
}
