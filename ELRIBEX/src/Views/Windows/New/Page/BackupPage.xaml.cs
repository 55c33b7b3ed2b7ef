using ELRIBEX.Components.Data.Backup;
using ELRIBEX.Components.firebase;
using ELRIBEX.Views.CustomControls;
using Lepo.i18n;
using System.Threading.Tasks;
using System.Windows;

namespace ELRIBEX.Views.Windows.New.Page;

/// <summary>
/// The cloud backup slots of the signed-in supporter, one Backup_Data_Control each.
/// </summary>
public partial class BackupPage : System.Windows.Controls.Page
{
    public enum State { Idle, Deleting, Uploading, Loading }

    public BackupPage()
    {
        InitializeComponent();
        TitleText.Text = Translator.String("supporter.features.backup.title");
        Loaded += async (_, _) => await Refresh();
    }

    /// <summary>
    /// Rebuilds the slots: none without a signed-in account, none when GetSlotAmount gives no
    /// slots (not a supporter), else as many as it gives, filled from the stored info.
    /// </summary>
    public async Task Refresh()
    {
        SlotsPanel.Children.Clear();
        if (!FirebaseControl.IsLoggedIn())
        {
            StatusText.Text = Translator.String("supporter.features.backup.signin");
            return;
        }
        SetWait(State.Loading);
        int amount = await FirebaseBackupControl.GetSlotAmount();
        if (amount < 1)
        {
            SetWait(State.Idle);
            StatusText.Text = Translator.String("supporter.features.backup.supporteronly");
            return;
        }
        await FirebaseBackupControl.GetBackupHolderInfo();
        for (int slot = 0; slot < amount; slot++)
        {
            var control = new Backup_Data_Control(this) { Margin = new Thickness(0, 0, 12, 12), MinWidth = 220 };
            control.load.Content = Translator.String("supporter.features.backup.button.load");
            control.save.Content = Translator.String("supporter.features.backup.button.save");
            control.delete.Content = Translator.String("supporter.features.backup.button.delete");
            SlotsPanel.Children.Add(control);
        }
        SetWait(State.Idle);
    }

    /// <summary>
    /// Busy while a slot uploads, loads or deletes (the slots are locked); back to idle, every
    /// slot shows the stored info again, which the finished action has updated.
    /// </summary>
    public void SetWait(State state)
    {
        bool busy = state != State.Idle;
        SlotsPanel.IsEnabled = !busy;
        BusyBar.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        StatusText.Text = state switch
        {
            State.Deleting => Translator.String("supporter.features.backup.state.deleting"),
            State.Uploading => Translator.String("supporter.features.backup.state.uploading"),
            State.Loading => Translator.String("supporter.features.backup.state.loading"),
            _ => string.Empty,
        };
        if (busy)
            return;
        var slots = FirebaseBackupControl.BackupHolderInfo?.slots;
        for (int slot = 0; slot < SlotsPanel.Children.Count; slot++)
        {
            BackupHolderInfo.BackupDataInfo? info = null;
            slots?.TryGetValue(slot, out info);
            ((Backup_Data_Control)SlotsPanel.Children[slot]).Set(slot, info!);
        }
    }
}
