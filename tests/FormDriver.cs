using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace NetBalancer.Tests
{
    /// <summary>
    /// Drives a form's own handlers and answers the message boxes they show.
    /// </summary>
    internal static class FormDriver
    {
        /// <summary>
        /// Non-public members are included so a form's private handlers and controls can be
        /// reached.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static T Field<T>(object form, string name)
        {
            // GetField returns null for a missing name, which ends here as a
            // NullReferenceException; private fields of base classes are not found.
            return (T)form.GetType().GetField(name, Members).GetValue(form);
        }

        public static object Call(object form, string method, params object[] args)
        {
            try
            {
                // An overloaded method name makes GetMethod throw AmbiguousMatchException.
                return form.GetType().GetMethod(method, Members).Invoke(form, args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwrapped so tests see the handler's own exception type.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Runs the action and closes every other window it opens; returns their captions.
        /// </summary>
        public static List<string> CloseDialogs(Form owner, Action action)
        {
            var captions = new List<string>();
            // Windows open before the action are never closed.
            var before = Application.OpenForms.Cast<Form>().ToList();
            // A Forms timer ticks only while this thread pumps messages, so windows are closed
            // while the action runs a modal loop.
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // Copied first, because closing a form changes OpenForms during enumeration.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != owner && !before.Contains(f)).ToList())
                {
                    captions.Add(open.Text);
                    open.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped even on failure, so later windows are left alone.
                timer.Stop();
            }
            return captions;
        }
    }
}
