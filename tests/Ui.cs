using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlbeVio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives Form1 as a user does: the form is shown, its handlers are called, and each message box
/// is answered with its first button (Yes, or OK) and its text recorded.
/// </summary>
static class Ui
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static Form1 Open()
    {
        Form1 form = new Form1();
        form.Show();
        Application.DoEvents();
        return form;
    }

    public static T Get<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, Any).GetValue(o);
    }

    public static object Call(object o, string name, params object[] args)
    {
        return o.GetType().GetMethod(name, Any).Invoke(o, args);
    }

    /// <summary>
    /// Calls the handler and returns the texts of the message boxes it showed.
    /// </summary>
    public static List<string> Click(Form1 form, string handler)
    {
        List<string> shown = new List<string>();
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += delegate
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                shown.Add(Get<string>(box, "msgbox_text"));
                Get<Button[]>(box, "buttons")[0].PerformClick();
            }
        };
        timer.Start();
        try
        {
            Call(form, handler, form, EventArgs.Empty);
        }
        finally
        {
            timer.Dispose();
        }
        return shown;
    }
}
