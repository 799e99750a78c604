/*
 * Routes message-box requests to a real Windows Forms dialog, or to the console when no form is
 * open. Each Show overload checks Application.OpenForms first. If at least one form is open, it
 * passes its arguments unchanged to the matching MessageBox.Show overload, with the first open
 * form as owner. If none is open, it prints only the text and returns a preset answer, so callers
 * that branch on the DialogResult still get a value without a dialog. No state is kept between
 * calls.
 */
namespace MiroLix.Search.WinForm.Forms
{
    using System;
    using System.Windows.Forms;

    public class MessageBoxEx
    {
        /// <summary>
        /// Picks the answer a console run reports for a given button set, so no user input is
        /// awaited. YesNo yields Yes; YesNoCancel and RetryCancel yield Cancel; AbortRetryIgnore
        /// yields Ignore; OK and OKCancel both yield OK.
        /// </summary>
        private static DialogResult resultForConsole(MessageBoxButtons buttons)
        {
            // Returned for any button value the switch does not list, so such a value behaves like
            // a plain OK box.
            DialogResult result = DialogResult.OK;
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    return DialogResult.OK;

                case MessageBoxButtons.OKCancel:
                    return DialogResult.OK;

                case MessageBoxButtons.AbortRetryIgnore:
                    return DialogResult.Ignore;

                case MessageBoxButtons.YesNoCancel:
                    return DialogResult.Cancel;

                case MessageBoxButtons.YesNo:
                    return DialogResult.Yes;

                case MessageBoxButtons.RetryCancel:
                    return DialogResult.Cancel;
            }
            return result;
        }

        public static DialogResult Show(string text)
        {
            // With no open form there is no owner window, so the text goes to standard output and
            // the result is OK, the only button this box has.
            if (Application.OpenForms == null || Application.OpenForms.Count == 0)
            {
                Console.WriteLine(text);
                return DialogResult.OK;
            }
            // The first form in OpenForms becomes the owner, whether or not it is the active one.
            return MessageBox.Show(Application.OpenForms[0], text);
        }

        public static DialogResult Show(string text, string caption)
        {
            if (Application.OpenForms == null || Application.OpenForms.Count == 0)
            {
                // The caption is dropped on the console path; only the text is printed.
                Console.WriteLine(text);
                return DialogResult.OK;
            }
            return MessageBox.Show(Application.OpenForms[0], text, caption);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            if (Application.OpenForms == null || Application.OpenForms.Count == 0)
            {
                Console.WriteLine(text);
                // From this overload on, the console result depends on the buttons: for example, a
                // YesNo request without open forms returns Yes as if the user had confirmed.
                return resultForConsole(buttons);
            }
            return MessageBox.Show(Application.OpenForms[0], text, caption, buttons);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (Application.OpenForms == null || Application.OpenForms.Count == 0)
            {
                Console.WriteLine(text);
                return resultForConsole(buttons);
            }
            return MessageBox.Show(Application.OpenForms[0], text, caption, buttons, icon);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            if (Application.OpenForms == null || Application.OpenForms.Count == 0)
            {
                Console.WriteLine(text);
                return resultForConsole(buttons);
            }
            // Like the icon, defaultButton has no effect on the console path; the preset answer
            // comes from the buttons alone.
            return MessageBox.Show(Application.OpenForms[0], text, caption, buttons, icon, defaultButton);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
        {
            if (Application.OpenForms == null || Application.OpenForms.Count == 0)
            {
                Console.WriteLine(text);
                return resultForConsole(buttons);
            }
            return MessageBox.Show(Application.OpenForms[0], text, caption, buttons, icon, defaultButton, options);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options, string helpFilePath)
        {
            if (Application.OpenForms == null || Application.OpenForms.Count == 0)
            {
                Console.WriteLine(text);
                return resultForConsole(buttons);
            }
            // helpFilePath is only handed to the dialog; the console path ignores it, as it
            // ignores the help arguments of the overloads below.
            return MessageBox.Show(Application.OpenForms[0], text, caption, buttons, icon, defaultButton, options, helpFilePath);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options, string helpFilePath, HelpNavigator navigator)
        {
            if (Application.OpenForms == null || Application.OpenForms.Count == 0)
            {
                Console.WriteLine(text);
                return resultForConsole(buttons);
            }
            return MessageBox.Show(Application.OpenForms[0], text, caption, buttons, icon, defaultButton, options, helpFilePath, navigator);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options, string helpFilePath, string keyword)
        {
            if (Application.OpenForms == null || Application.OpenForms.Count == 0)
            {
                Console.WriteLine(text);
                return resultForConsole(buttons);
            }
            return MessageBox.Show(Application.OpenForms[0], text, caption, buttons, icon, defaultButton, options, helpFilePath, keyword);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options, string helpFilePath, HelpNavigator navigator, object param)
        {
            if (Application.OpenForms == null || Application.OpenForms.Count == 0)
            {
                Console.WriteLine(text);
                return resultForConsole(buttons);
            }
            // param is forwarded with navigator to MessageBox.Show; without open forms it is never
            // used.
            return MessageBox.Show(Application.OpenForms[0], text, caption, buttons, icon, defaultButton, options, helpFilePath, navigator, param);
        }
    }
}
