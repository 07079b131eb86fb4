/*
 * A password box whose Password can be bound (the standard PasswordBox does not offer its
 * password as a dependency property). Typing updates Password; setting Password fills the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenneNor.CyleVel.UI.View.Controls
{
    public class OxPasswordField : UserControl
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            nameof(Password), typeof(string), typeof(OxPasswordField),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private readonly PasswordBox passwordBox = new PasswordBox();
        private bool updating;

        public OxPasswordField()
        {
            Content = passwordBox;
            passwordBox.PasswordChanged += PasswordBoxPasswordChanged;
            // Focus() on the field works and hands the focus on; Tab goes straight to the box.
            Focusable = true;
            IsTabStop = false;
        }

        /// <summary>
        /// The password typed.
        /// </summary>
        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Focus on the field goes on to the box inside, so the user can type at once.
            if (Equals(e.NewFocus, this))
            {
                passwordBox.Focus();
            }
        }

        private void PasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            updating = true;
            Password = passwordBox.Password;
            updating = false;
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var field = (OxPasswordField)d;
            if (!field.updating && field.passwordBox.Password != (string)e.NewValue)
            {
                field.passwordBox.Password = (string)e.NewValue ?? string.Empty;
            }
        }
    }
}
