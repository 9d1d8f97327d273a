using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SelriVia.Tests
{
    /// <summary>
    /// What the tests need of the windows: their designer fields, and a user who answers dialogs.
    /// </summary>
    internal static class Forms
    {
        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Answers each modal dialog, as a user would, with result, and notes its title.
        /// </summary>
        internal static Timer AnswerDialogs(DialogResult result, List<string> titles)
        {
            Timer timer = new Timer() { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToArray())
                {
                    titles.Add(form.Text);
                    form.DialogResult = result;
                }
            };
            timer.Start();
            return timer;
        }
    }
}
