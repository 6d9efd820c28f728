using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Platform;

namespace GaldeTro.Localization;

/// <summary>
/// Manages application localization.
/// </summary>
public sealed class LocalizationManager : INotifyPropertyChanged
{
    /// <summary>
    /// Lazy in its default mode builds the single instance once, even when first reached from
    /// several threads.
    /// </summary>
    private static readonly Lazy<LocalizationManager> _instance = new(() => new LocalizationManager());
    public static LocalizationManager Instance => _instance.Value;

    private ResourceDictionary? _currentDictionary;

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? LanguageChanged;

    /// <summary>
    /// Starts at the enum's zero value with no dictionary loaded; SetLanguage uses the dictionary,
    /// not this field, to tell that nothing is loaded yet.
    /// </summary>
    private SupportedLanguage _currentLanguage;

    public SupportedLanguage CurrentLanguage
    {
        get => _currentLanguage;
        // Private, so only SetLanguage changes the language; PropertyChanged fires only on an
        // actual change.
        private set
        {
            if (_currentLanguage != value)
            {
                _currentLanguage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLanguage)));
            }
        }
    }

    /// <summary>
    /// Sets the application language.
    /// </summary>
    public void SetLanguage(SupportedLanguage language)
    {
        // Before the application exists this is a no-op and all state stays unchanged.
        if (Avalonia.Application.Current == null)
        {
            Console.WriteLine("❌ Application.Current is null");
            return;
        }

        // Both conditions are needed so the first call still loads strings when the requested
        // language equals the default value.
        if (_currentLanguage == language && _currentDictionary != null)
        {
            Console.WriteLine($"ℹ️ Already in language: {language}");
            return;
        }

        // Every value other than English maps to Spanish.
        var cultureName = language == SupportedLanguage.English ? "en" : "es";
        Console.WriteLine("🌐 Changing language to: " + cultureName);

        try
        {
            // Load the new dictionary
            var uri = new Uri($"avares://GaldeTro/Resources/StringResources.{cultureName}.axaml");
            Console.WriteLine($"📦 Loading resource from: {uri}");
            
            // Loaded before anything is removed, so a load failure leaves the current resources
            // untouched.
            var newDictionary = LoadResourceDictionaryFromStream(uri);

            // Update Application.Resources
            if (Avalonia.Application.Current.Resources is ResourceDictionary appResources)
            {
                // Remove ALL old language dictionaries
                // We need to find and remove dictionaries that were added via LoadResourceDictionary
                var mergedDictionaries = appResources.MergedDictionaries;
                Console.WriteLine($"📚 Found {mergedDictionaries.Count} merged dictionaries before removal");
                
                // Al usar Avalonia.Markup.Xaml, los ResourceDictionary se cargan como IResourceProvider
                // que pueden ser ResourceIncludes o ResourceDictionaries directos
                var toRemove = new List<IResourceProvider>();
                
                // The loop only collects candidates; removal waits until the scan ends.
                foreach (var provider in mergedDictionaries.ToList())
                {
                    bool shouldRemove = false;
                    // The ResourceInclude branch matches on this simple type name; of those, only
                    // an include of the string resources is removed.
                    string providerType = provider.GetType().Name;
                    
                    Console.WriteLine($"🔍 Checking provider: {providerType}");
                    
                    // Check if it's a ResourceDictionary with our language keys
                    if (provider is ResourceDictionary dict)
                    {
                        // Dictionaries holding neither marker key stay merged.
                        if (dict.ContainsKey("Menu.Language") || dict.ContainsKey("Menu.About"))
                        {
                            shouldRemove = true;
                            Console.WriteLine($"✅ Found ResourceDictionary with language keys");
                        }
                    }
                    // Check if it's a ResourceInclude (common when using Avalonia.Markup.Xaml)
                    else if (providerType == "ResourceInclude")
                    {
                        // Un ResourceInclude solo es de idioma si apunta a StringResources;
                        // los demás (temas, densidad) conservan sus recursos
                        shouldRemove = provider is ResourceInclude { Source: { } includeSource } &&
                                       includeSource.ToString().Contains("StringResources.");
                        Console.WriteLine($"✅ ResourceInclude is language resource: {shouldRemove}");
                    }
                    // Check by source path
                    else
                    {
                        // Try to get source via reflection for other types
                        try
                        {
                            // Any reflection failure leaves the provider in place.
                            var sourceProperty = provider.GetType().GetProperty("Source");
                            if (sourceProperty != null)
                            {
                                var sourceValue = sourceProperty.GetValue(provider)?.ToString();
                                if (sourceValue != null)
                                {
                                    // A plain substring match on the source text.
                                    if (sourceValue.Contains("StringResources.en") || 
                                        sourceValue.Contains("StringResources.es"))
                                    {
                                        shouldRemove = true;
                                        Console.WriteLine($"✅ Found provider with StringResources source: {sourceValue}");
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Ignore reflection errors
                        }
                    }
                    
                    if (shouldRemove)
                    {
                        toRemove.Add(provider);
                        Console.WriteLine($"🗑️ Marked for removal: {providerType}");
                    }
                }
                
                // Si no encontramos ninguno, remover al menos el que añadió el cambio anterior
                if (toRemove.Count == 0 && _currentDictionary != null)
                {
                    // Only the dictionary an earlier switch added; on the first switch nothing
                    // merged is this method's, so every other provider stays.
                    Console.WriteLine($"⚠️ No language dictionaries identified, removing the previous language dictionary as fallback");
                    toRemove.Add(_currentDictionary);
                }
                
                // Remove old dictionaries
                foreach (var oldDict in toRemove)
                {
                    if (mergedDictionaries.Contains(oldDict))
                    {
                        mergedDictionaries.Remove(oldDict);
                        Console.WriteLine($"✅ Removed provider: {oldDict.GetType().Name}");
                    }
                }
                
                // Add new dictionary at the beginning
                mergedDictionaries.Insert(0, newDictionary);
                Console.WriteLine($"✅ Added new ResourceDictionary at position 0");
                Console.WriteLine($"📚 Total merged dictionaries after: {mergedDictionaries.Count}");

                // State changes only after the new dictionary is merged; if an earlier step
                // throws, CurrentLanguage and _currentDictionary keep their old values.
                _currentDictionary = newDictionary;
                CurrentLanguage = language;
                
                // Raised after the new dictionary is merged, so handlers calling GetString already
                // get the new text.
                LanguageChanged?.Invoke(this, EventArgs.Empty);
                Console.WriteLine("✅ Language changed to " + cultureName + " successfully");
                
                // Forzar actualización de todos los recursos estáticos
                // Esto es importante porque StaticResource se evalúa en tiempo de carga
                ForceResourceUpdate();
            }
            else
            {
                Console.WriteLine("❌ Application.Resources is not a ResourceDictionary");
            }
        }
        catch (Exception ex)
        {
            // Errors end here and callers get no exception; a load failure keeps the previous
            // language active.
            Console.WriteLine("❌ Error loading localization: " + ex.Message);
            Console.WriteLine("❌ Stack trace: " + ex.StackTrace);
        }
    }

    /// <summary>
    /// Fuerza la actualización de todos los recursos en la aplicación
    /// </summary>
    private void ForceResourceUpdate()
    {
        // Forzar re-renderizado de todas las ventanas y vistas
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Only the classic desktop lifetime is walked; other lifetimes skip the refresh.
            Console.WriteLine("🔄 Forcing resource update on all windows...");
            
            // Forzar actualización de la ventana principal
            if (desktop.MainWindow != null)
            {
                ForceResourceUpdateOnControl(desktop.MainWindow);
            }

            // Forzar actualización de todas las ventanas abiertas
            foreach (var window in desktop.Windows)
            {
                // The main window was handled above; skipping it avoids a second walk of its tree.
                if (window != desktop.MainWindow)
                {
                    ForceResourceUpdateOnControl(window);
                }
            }
            
            Console.WriteLine("✅ Resource update completed");
        }
    }

    /// <summary>
    /// Null is ignored so callers need not check. A failure on one control is logged and its
    /// siblings are still processed.
    /// </summary>
    private void ForceResourceUpdateOnControl(Control? control)
    {
        if (control == null) return;

        try
        {
            // Invalidar todo el árbol visual para forzar re-evaluación de StaticResource
            control.InvalidateArrange();
            control.InvalidateMeasure();
            control.InvalidateVisual();
            
            // Procesar todos los hijos recursivamente
            ProcessChildrenRecursive(control);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"⚠️ Error updating resources on {control.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Children are reached through type-specific collections and then through LogicalChildren; a
    /// child present in both is processed once per collection.
    /// </summary>
    private void ProcessChildrenRecursive(Control control)
    {
        try
        {
            // Procesar Panel children
            if (control is Panel panel)
            {
                foreach (var child in panel.Children)
                {
                    if (child is Control childControl)
                    {
                        ForceResourceUpdateOnControl(childControl);
                    }
                }
            }
            // Procesar ContentControl content
            else if (control is ContentControl contentControl)
            {
                if (contentControl.Content is Control contentControlItem)
                {
                    ForceResourceUpdateOnControl(contentControlItem);
                }
            }
            // Procesar ItemsControl items
            else if (control is ItemsControl itemsControl)
            {
                foreach (var item in itemsControl.Items)
                {
                    if (item is Control itemControl)
                    {
                        ForceResourceUpdateOnControl(itemControl);
                    }
                }
                
                // También revisar LogicalChildren de ItemsControl
                foreach (var logicalChild in ((ILogical)itemsControl).LogicalChildren)
                {
                    if (logicalChild is Control logicalControl)
                    {
                        ForceResourceUpdateOnControl(logicalControl);
                    }
                }
            }
            // Procesar MenuItem children (MenuItem es un ItemsControl)
            else if (control is MenuItem menuItem)
            {
                // MenuItem hereda de ItemsControl, así que ya se procesa arriba
                foreach (var item in menuItem.Items)
                {
                    if (item is MenuItem subMenuItem)
                    {
                        ForceResourceUpdateOnControl(subMenuItem);
                    }
                    else if (item is Control itemControl)
                    {
                        ForceResourceUpdateOnControl(itemControl);
                    }
                }
            }

            // Procesar LogicalChildren de todos los controles (incluyendo Menu)
            if (control is ILogical logical)
            {
                foreach (var logicalChild in logical.LogicalChildren)
                {
                    // The self check guards only a direct self-reference; recursion ends at
                    // controls with no logical children.
                    if (logicalChild is Control logicalControl && logicalControl != control)
                    {
                        ForceResourceUpdateOnControl(logicalControl);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"⚠️ Error processing children of {control.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Tries the XAML loader first, then parses the raw file; both paths return a new dictionary of
    /// plain key/value entries.
    /// </summary>
    private ResourceDictionary LoadResourceDictionaryFromStream(Uri uri)
    {
        // Método alternativo: cargar el XAML directamente como XML
        var dict = new ResourceDictionary();
        
        try
        {
            // Intentar cargar usando AvaloniaXamlLoader primero (puede ser más confiable)
            try
            {
                // Only top-level keys are copied, each resolved with no theme variant. A result
                // that is not a ResourceDictionary falls through to the stream method without a
                // message.
                var loadedDict = Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(uri) as ResourceDictionary;
                if (loadedDict != null)
                {
                    // Copiar todos los recursos al diccionario que retornamos
                    foreach (var key in loadedDict.Keys)
                    {
                        if (loadedDict.TryGetResource(key, null, out var value))
                        {
                            dict[key] = value;
                        }
                    }
                    Console.WriteLine($"✅ Loaded ResourceDictionary using AvaloniaXamlLoader, contains {dict.Count} resources");
                    return dict;
                }
            }
            catch (Exception loaderEx)
            {
                Console.WriteLine($"⚠️ AvaloniaXamlLoader failed: {loaderEx.Message}, trying stream method");
            }

            Stream? stream = null;
            try
            {
                stream = AssetLoader.Open(uri);
                if (stream == null)
                {
                    // Intentar buscar como recurso embebido en el ensamblado
                    var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    // Obtener todos los recursos embebidos para debugging
                    var resourceNames = assembly.GetManifestResourceNames();
                    Console.WriteLine($"📋 Available manifest resources: {string.Join(", ", resourceNames)}");
                    
                    // Intentar con el nombre del archivo
                    var langCode = uri.ToString().Contains("es") ? "es" : "en";
                    // For the URI built in SetLanguage this is the file name, such as
                    // StringResources.es.axaml.
                    var fileName = uri.Segments.LastOrDefault() ?? $"StringResources.{langCode}.axaml";
                    
                    // Intentar diferentes variantes de nombres de recursos
                    var possibleResourceNames = new[]
                    {
                        $"GaldeTro.Resources.{fileName}",
                        $"Resources.{fileName}",
                        fileName
                    };
                    
                    // Names are tried in order and the first stream found wins.
                    foreach (var resourceName in possibleResourceNames)
                    {
                        stream = assembly.GetManifestResourceStream(resourceName);
                        if (stream != null)
                        {
                            Console.WriteLine($"✅ Found resource with name: {resourceName}");
                            break;
                        }
                    }
                    
                    if (stream == null)
                    {
                        throw new FileNotFoundException($"Resource not found: {uri}. Checked: {string.Join(", ", possibleResourceNames)}. Available resources: {string.Join(", ", resourceNames)}");
                    }
                }
                else
                {
                    Console.WriteLine($"✅ Resource stream opened successfully: {uri}");
                }

                // Leer el XML
                using (stream)
                using (var reader = System.Xml.XmlReader.Create(stream))
                {
                    var doc = System.Xml.Linq.XDocument.Load(reader);
                    var ns = System.Xml.Linq.XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml");
                    
                    // Only x:String elements with a non-empty x:Key are read; other resource types
                    // are skipped, and a repeated key keeps its last value.
                    foreach (var element in doc.Descendants(ns + "String"))
                    {
                        var keyAttr = element.Attribute(ns + "Key");
                        if (keyAttr != null && !string.IsNullOrEmpty(keyAttr.Value))
                        {
                            var key = keyAttr.Value;
                            // Value joins all text inside the element, whitespace included.
                            var value = element.Value;
                            dict[key] = value;
                        }
                    }
                }
                
                Console.WriteLine($"✅ Loaded dictionary from stream, contains {dict.Count} resources");
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Error loading resource stream: " + ex.Message);
                Console.WriteLine("❌ Stack trace: " + ex.StackTrace);
                // Rethrown so SetLanguage stops before touching the merged dictionaries; the outer
                // catch logs the same error again.
                throw;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("❌ Error loading resource: " + ex.Message);
            Console.WriteLine("❌ Stack trace: " + ex.StackTrace);
            throw;
        }
        
        // Reached only by the stream path.
        return dict;
    }

    /// <summary>
    /// Gets a string from resources, with optional formatting.
    /// </summary>
    public string GetString(string resourceKey, params object[] args)
    {
        // Without an application the key itself is returned, as it also is for a missing or
        // non-string resource.
        if (Avalonia.Application.Current == null)
            return resourceKey;

        // The lookup goes through the application's resources, including the merged language
        // dictionary.
        if (Avalonia.Application.Current.TryGetResource(resourceKey, null, out var resource))
        {
            if (resource is string value)
            {
                if (args == null || args.Length == 0)
                {
                    return value;
                }

                // A template like "Timer {0} done" with args ["Tea"] gives "Timer Tea done"; a
                // format error, such as {1} with one argument, returns the raw template.
                try
                {
                    return string.Format(value, args);
                }
                catch
                {
                    return value;
                }
            }
        }
        return resourceKey;
    }
}
