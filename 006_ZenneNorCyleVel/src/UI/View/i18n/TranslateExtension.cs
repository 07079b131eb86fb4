/*
 * XAML markup extension that looks up translated text by key. In a designer it returns the
 * translated string directly. At run time it returns a binding to the Value of a TranslationData
 * built from the key and optional format arguments. The arguments come from ArgsBinding's path,
 * read from the target element's DataContext.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using ZenneNor.CyleVel.i18n;

namespace ZenneNor.CyleVel.UI.View.i18n
{
    [MarkupExtensionReturnType(typeof(object))]
    public class TranslateExtension : MarkupExtension
    {
        public Binding ArgsBinding { get; set; }

        private FrameworkElement extendedElement;
        private DependencyProperty extendedProperty;

        public TranslateExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        private bool IsInDesignMode()
        {
            // Reads the default of the designer flag, which is true when running inside a XAML
            // designer and false in the running application.
            return ((bool) DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (IsInDesignMode())
            {
                var tm = new TranslationManager(new ResXTranslationProvider("ZenneNor.CyleVel.i18n.Resources"));
                return tm.Translate(Key);
            }

            object[] args = null;

            if (serviceProvider.GetService(typeof(IProvideValueTarget)) is IProvideValueTarget target)
            {
                extendedElement = target.TargetObject as FrameworkElement;
                extendedProperty = target.TargetProperty as DependencyProperty;

                // With neither a target element nor a target property, the visible marker string
                // is returned instead of a binding.
                if (extendedElement == null && extendedProperty == null)
                {
                    return $"!i18n!{Key}";
                }

                if (ArgsBinding != null && extendedElement != null)
                {
                    // The path is read only once, when the markup is applied, so later DataContext
                    // changes do not refresh the arguments.
                    var argsValue = PropertyPathHelper.GetValue(extendedElement.DataContext,
                        ArgsBinding.Path.Path);

                    args = argsValue as object[];
                    // Any non-array result, including null, is wrapped in a one-element array; for
                    // example a count of 3 becomes { 3 }.
                    if (args == null) args = new[] { argsValue };
                }
            }

            // Binding to Value on a fresh TranslationData lets the target follow that property
            // rather than a fixed string.
            var valueBinding = new Binding("Value") { Source = new TranslationData(Key, args) };
            return valueBinding.ProvideValue(serviceProvider);
        }
    }
}
