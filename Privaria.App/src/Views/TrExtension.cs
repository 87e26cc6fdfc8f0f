/*
 * Binds a UI property one-way to the shared Localizer's indexer for the given key, so the text
 * follows the localizer's change notifications.
 */
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Privaria.App.Services;
using System;

namespace Privaria.App.Views;

/// <summary>Dynamic UI-language lookup: <c>{strings:Tr Key}</c>.</summary>
public sealed class TrExtension : MarkupExtension
{
    public TrExtension(string key) => Key = key;
    public string Key { get; }
    public override object ProvideValue(IServiceProvider serviceProvider)
        => new ReflectionBinding("[" + Key + "]") { Source = Localizer.Instance, Mode = BindingMode.OneWay };
}
