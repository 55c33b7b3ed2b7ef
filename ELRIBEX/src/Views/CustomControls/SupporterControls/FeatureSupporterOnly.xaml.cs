/*
 * Offers monthly and yearly supporter plans, with prices and link targets read from DynamicValues
 * by key and built-in strings used when a key has no value. Prices are shown once the control
 * loads and again whenever DynamicValues calls back the registered ApplyPrices. Each plan button
 * opens its link, raises PlanSubscribed and posts an analytics event. The explore button opens the
 * supporter page in settings and raises ExploreRequested.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Components.firebase;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.CustomControls.SupporterControls;

public partial class FeatureSupporterOnly : UserControl
{
    public static readonly DependencyProperty IsFeatureClickedProperty =
        DependencyProperty.Register("IsFeatureClicked", typeof(bool), typeof(FeatureSupporterOnly), new PropertyMetadata(true));

    const string KeyMonthlyUrl = "supporter.url.monthly";
    const string KeyYearlyUrl = "supporter.url.yearly";
    const string KeyMonthlyPrice = "supporter.price.monthly";
    const string KeyYearlyPrice = "supporter.price.yearly";

    public bool IsFeatureClicked
    {
        get => (bool)(GetValue(IsFeatureClickedProperty));
        set => SetValue(IsFeatureClickedProperty, value);
    }

    /// <summary>Fires when the user clicks a plan button.</summary>
    public event Action PlanSubscribed;

    /// <summary>Fires when the user asks to explore the supporter features.</summary>
    public event Action ExploreRequested;

    public FeatureSupporterOnly()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    void OnLoaded(object sender, RoutedEventArgs e)
    {
        ApplyPrices();
        // Registering the same method lets later changes to the dynamic values refresh the labels
        // without reloading the control.
        DynamicValues.Register(ApplyPrices);
    }

    /// <summary>
    /// Dispatcher.Invoke moves the label update onto the UI thread, so the callback may arrive from
    /// any thread; when it is already on that thread, the delegate runs at once.
    /// </summary>
    void ApplyPrices() => Dispatcher.Invoke(() =>
    {
        MonthlyPriceLabel.Text = DynamicValues.Instance.Get(KeyMonthlyPrice, "$3.99");
        YearlyPriceLabel.Text = DynamicValues.Instance.Get(KeyYearlyPrice, "$39.99");
    });

    public void MonthlyCard_Click(object sender, RoutedEventArgs e)
    {
        Misc.OpenUrl(DynamicValues.Instance.Get(KeyMonthlyUrl, "https://mra.mellano.com/supporter"));
        PlanSubscribed?.Invoke();
        Analytics.Post(Analytics.EventData.New("supporter_monthly_clicked"));
    }

    public void YearlyCard_Click(object sender, RoutedEventArgs e)
    {
        Misc.OpenUrl(DynamicValues.Instance.Get(KeyYearlyUrl, "https://mra.mellano.com/supporter"));
        PlanSubscribed?.Invoke();
        Analytics.Post(Analytics.EventData.New("supporter_yearly_clicked"));
    }

    void ExploreFeaturesButton_Click(object sender, RoutedEventArgs e)
    {
        // The page is shown before ExploreRequested is raised, so handlers find it already open.
        Views.Pages.New_2026.Settings.SettingsPageNew.Instance.ShowSupporterPage();
        ExploreRequested?.Invoke();
        Analytics.Post(Analytics.EventData.New("supporter_explore_clicked"));
    }
}
