/*
 * Holds the app's display settings (background and label colours, an image path and a toggle) as
 * one shared instance, raising an event whenever a property is set. Current loads that instance
 * lazily from MAUI Preferences, preferring a saved JSON copy of the whole object and otherwise
 * building defaults from the separately stored image path and toggle. Save writes the JSON plus
 * those two values back, so LoadSettings can restore them.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using System;

namespace QrCodeGenerator.ConfiguracoesLayout;

internal class AppSettings
{
    private Color _backgroundColor;
    private Color _labelTextColor = Colors.White;
    private string _imagePath;
    private bool _toggleState;

    public event EventHandler<Color> BackgroundColorChanged;
    public event EventHandler<Color> LabelTextColorChanged;
    public event EventHandler<Switch> ToggleStateChanged;
    public event EventHandler<ImageSource> ImageStateChanged;

    public bool ToggleState
    {
        get => _toggleState; set
        {
            _toggleState = value;
            // Subscribers get a new Switch carrying the value, not any control the caller owns.
            ToggleStateChanged?.Invoke(this, new Switch { IsToggled = value });
        }
    }
    public Color BackgroundColor
    {
        get => _backgroundColor;
        set
        {
            _backgroundColor = value;
            BackgroundColorChanged?.Invoke(this, value);
        }
    }
    public Color LabelTextColor
    {
        get
        {
            return _labelTextColor;
        }
        set
        {
            _labelTextColor = value;
            LabelTextColorChanged?.Invoke(this, value);
        }
    }
    public string ImagePath { 
        get => _imagePath;
        set
    {
        _imagePath = value;
        // The string is passed where an ImageSource is expected, relying on MAUI's implicit
        // conversion from a file path or URI string.
        ImageStateChanged?.Invoke(this, value);
    }
    }
    /// <summary>
    /// Configurações pré-definidas para carregar no app
    /// </summary>
    public AppSettings()
    {

        // Each construction replaces the shared instance, including the one Newtonsoft creates
        // while deserializing in LoadSettings.
        Current = this;

        Current.BackgroundColorChanged += HandleBackgroundColorChanged;
        Current.LabelTextColorChanged += HandleLabelTextColorChanged;
        Current.ImageStateChanged += HandleImageSourceChanged;
        // Setting through the property raises ToggleStateChanged; on the JSON path this value is
        // then overwritten by the deserialized ToggleState.
        ToggleState = Microsoft.Maui.Storage.Preferences.Get(nameof(ToggleState), false);
    }

    private void HandleBackgroundColorChanged(object sender, Color color)
    {
    }
    private void HandleLabelTextColorChanged(object sender, Color color)
    {

    }

    private void HandleImageSourceChanged(object sender, ImageSource e)
    {
        
    }

    static AppSettings _current;

    /// <summary>
    /// Carregar cores default
    /// </summary>
    public static AppSettings Current
    {
        get
        {
            if (_current == null)
            {
                _current = LoadSettings();
            }
            return _current;
        }
        set
        {

            _current = value;
           

        }
    }

    /// <summary>
    /// Salvar cores
    /// </summary>
    public void Save()
    {
            // Every public property is serialized, so the JSON copy already holds ImagePath and
            // ToggleState; the separate keys serve the fallback in LoadSettings.
            var jsonString = JsonConvert.SerializeObject(this);

            // Save to preferences
            Microsoft.Maui.Storage.Preferences.Set(nameof(ImagePath), ImagePath);
            Microsoft.Maui.Storage.Preferences.Set(nameof(AppSettings), jsonString);
            Microsoft.Maui.Storage.Preferences.Set(nameof(ToggleState), ToggleState);

    }
    /// <summary>
    /// Carregar cores salvas
    /// </summary>
    /// <returns>AppSettins</returns>
    public static AppSettings LoadSettings()
    {
        // Check preferences first
        var imagePath = Microsoft.Maui.Storage.Preferences.Get(nameof(ImagePath), string.Empty);
        var toggleState = Microsoft.Maui.Storage.Preferences.Get(nameof(ToggleState), false);
        var jsonString = Microsoft.Maui.Storage.Preferences.Get(nameof(AppSettings), string.Empty);

        // A stored JSON copy wins; the separate imagePath and toggleState values are used only
        // when no JSON has been saved.
        if (!string.IsNullOrEmpty(jsonString))
        {
            return JsonConvert.DeserializeObject<AppSettings>(jsonString);
        }

        // Last resort: Create default settings
        return new()
        {
            ImagePath = imagePath,
            ToggleState = toggleState,
        };
    }

    
}
