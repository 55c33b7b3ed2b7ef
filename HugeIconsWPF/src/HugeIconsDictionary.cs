/*
 * A resource dictionary that loads its content from the library's packaged XAML, so it can be
 * merged into resources without naming the URI.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace HugeIconsWPF;

[UsableDuringInitialization(true), Ambient, Localizability(LocalizationCategory.Ignore)]
public class HugeIconsDictionary : ResourceDictionary
{
    private const string DictionaryUri = "pack://application:,,,/HugeIconsWPF;component/HugeIconsDictionary.xaml";

    public HugeIconsDictionary()
    {
        Source = new Uri(DictionaryUri, UriKind.Absolute);
    }
}
