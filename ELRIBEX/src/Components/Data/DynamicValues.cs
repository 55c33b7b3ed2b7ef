/*
 * Holds a string map received at startup from StartDataGetter and lets other code read entries by
 * key or wait for them to arrive. The constructor registers OnDataGet, which replaces Urls, sets
 * IsGetComplete and then calls the stored completion handlers. Handlers added after that point are
 * called as soon as they are added, so a late subscriber still runs.
 */
using Lepo.i18n;
using ELRIBEX.Components.Helpers;
using Newtonsoft.Json;
using static ELRIBEX.Components.StartDataGetter;

#nullable disable
namespace ELRIBEX.Components.Data;

public class DynamicValues
{
    public static readonly DynamicValues Instance = new DynamicValues();

    public Dictionary<string, string> Urls { get; set; } = new Dictionary<string, string>();

    

    public EventHandler? _onGetComplete;

    

    public DynamicValues()
    {
        StartDataGetter.Instance.Register(StartDataGetter.DataType.DynamicValues, new EventHandler<StartDataGetter.Root>(this.OnDataGet));
    }

    private void OnDataGet(object? sender, Root e)
    {
        this.Urls = e.dynamicValues;
        this.IsGetComplete = true;
        this.Invoke(this._onGetComplete);
    }

    private void Invoke(EventHandler e)
    {
        if (e == null)
            return;
        e((object)this, EventArgs.Empty);
    }

    /// <summary>
    /// Wraps a parameterless callback as a handler on the shared instance; it therefore runs
    /// immediately if the data has already arrived.
    /// </summary>
    public static void Register(Action OnGetComplete)
    {
        DynamicValues.Instance.OnGetComplete += (EventHandler)((s, e) => OnGetComplete());
    }

    public event EventHandler OnGetComplete
    {
        add
        {
            // Once data has arrived, a new handler is called at once and is still stored, so it
            // runs again if OnDataGet fires a second time.
            if (this.IsGetComplete)
                this.Invoke(value);
            this._onGetComplete += value;
        }
        remove
        {
            if (value == null)
                return;
            EventHandler onGetComplete = this._onGetComplete;
            if (onGetComplete == null)
                return;
            this._onGetComplete -= value;
        }
    }

    public bool IsGetComplete { get; private set; }

    public string Get(string key, string defaultValue = "")
    {
        if (this.Urls == null)
            return defaultValue;
        string str;
        return this.Urls.TryGetValue(key, out str) ? str : defaultValue;
    }

    /// <summary>
    /// Converts the stored text with Convert.ChangeType, so T must be a type a string converts to:
    /// "42" read as int gives 42, while "abc" or a missing key gives defaultValue.
    /// </summary>
    public T Get<T>(string key, T defaultValue = default)
    {
        string str;
        if (this.Urls == null || !this.Urls.TryGetValue(key, out str))
            return defaultValue;
        try
        {
            return (T)Convert.ChangeType((object)str, typeof(T));
        }
        catch
        {
            return defaultValue;
        }
    }
}
