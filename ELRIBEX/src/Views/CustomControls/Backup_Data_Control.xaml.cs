/*
 * Shows one backup slot and runs save, load and delete for it against FirebaseBackupControl. Set
 * fills the slot number and summary and decides which buttons appear, and each click handler
 * reports a busy state to the parent BackupPage around its awaited call and returns it to Idle
 * afterwards. Save asks for confirmation only when the slot already holds a backup, and load
 * always asks. While loading it also supplies two callbacks that ask whether each local list
 * should be overwritten or merged.
 */
using Lepo.i18n;
using ELRIBEX.Components;
using ELRIBEX.Components.Data.Backup;
using ELRIBEX.Components.Dialog;
using ELRIBEX.Components.firebase;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Views.Windows.New.Page;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static ELRIBEX.Views.Windows.New.Page.BackupPage;
using MessageBox = ELRIBEX.Components.Dialog.MessageBox;

namespace ELRIBEX.Views.CustomControls
{
	/// <summary>
	/// Interaction logic for Backup_Data_Control.xaml
	/// </summary>
	public partial class Backup_Data_Control : UserControl
	{
		/// <summary>
		/// Null when the parameterless constructor is used, in which case SetState does nothing.
		/// </summary>
		private BackupPage parent;

		/// <summary>
		/// Stays -1 until Set is called, and every backup action returns early while it is
		/// negative.
		/// </summary>
		private int currentSlot = -1;
		private BackupHolderInfo.BackupDataInfo info;

		private static string text = "{0} | {1} | {2}";

		public Backup_Data_Control()
		{
			InitializeComponent();
			ButtonState(false);
		}
		public Backup_Data_Control(BackupPage parent)
		{
			InitializeComponent();
			this.parent = parent;
			ButtonState(false);
		}

		public void Set(int slot, BackupHolderInfo.BackupDataInfo info)
		{
			currentSlot = slot;
			this.info = info;
			// A null info is treated like an empty slot, so the info texts keep their previous
			// values but their panel is hidden.
			if(info == null || !info.IsBackedUp)
			{
				ButtonState(false);
			}else
			{
				infoText1.Text = Translator.Prepare("supporter.features.backup.history.text", info.HistoryMusicAmount);
				infoText2.Text = Translator.Prepare("supporter.features.backup.liked.text", info.LikedMusicAmount);
				infoText3.Text = info.BackupDate.ToLocalTime().ToString("g");
				ButtonState(true);
			}
			// Slots are zero-based inside the control but shown one-based, so slot 0 appears as
			// slot 1.
			slotName.Text = Translator.Prepare("supporter.features.backup.slot", slot + 1);
		}
		/// <summary>
		/// Load, delete and the info panel follow the flag together, while save stays visible so an
		/// empty slot can still be filled.
		/// </summary>
		private void ButtonState(bool enable)
		{
			delete.Visibility = MiscEx.VisibleIfTrue(enable);
			load.Visibility = delete.Visibility;
			innfoPanel.Visibility = delete.Visibility;
			save.Visibility = Visibility.Visible;
		}

		private async void delete_Click(object sender, RoutedEventArgs e)
		{
			SetState(BackupPage.State.Deleting);
			await DeleteBackup();
			
			SetState(BackupPage.State.Idle);
		}

		private async Task DeleteBackup()
		{
			if(currentSlot < 0) { return; }
			await FirebaseBackupControl.DeleteBackup(currentSlot);
		}

		private async void save_Click(object sender, RoutedEventArgs e)
		{
			// The flag starts false and only the yes callback sets it, so closing or declining the
			// dialog cancels the upload.
			bool continueAction = false;
			if (info != null && info.IsBackedUp)
			{
				await MessageBox.ShowYesNoAsync(Translator.String("supporter.features.backup.question.save"), () => { continueAction = true; });
				if (!continueAction) { return; }
			}
			// The busy state is set only after the confirmation, so declining never shows the wait
			// state.
			SetState(BackupPage.State.Uploading);
			await SaveBackup();

			SetState(BackupPage.State.Idle);
		}
		private async Task SaveBackup()
		{
			if (currentSlot < 0) { return; }
			await FirebaseBackupControl.UploadBackup(currentSlot);
		}

		private async void load_Click(object sender, RoutedEventArgs e)
		{
			// Unlike save, load always asks, because it changes local data even when the slot was
			// just shown as backed up.
			bool continueAction = false;
			await MessageBox.ShowYesNoAsync(Translator.String("supporter.features.backup.question.load"), () => { continueAction = true; });
			if (!continueAction) { return; }
			SetState(BackupPage.State.Loading);
			bool result = await LoadBackup();
			GarmeTo.Debugg.WriteLine("Result is " + result);
			SetState(BackupPage.State.Idle);
		}
		private async Task<bool> LoadBackup()
		{
			if (currentSlot < 0) { return false; }
			return await FirebaseBackupControl.LoadBackup(currentSlot, askOverwriteHistory, askOverwriteLiked);
		}

		/// <summary>
		/// Asked only when the local list is not empty: true replaces it with the backup, false merges.
		/// The answer is awaited, so the choice really decides.
		/// </summary>
		private Task<bool> askOverwriteHistory() => askOverwrite(
			Translator.String("supporter.features.backup.load.overwrite.history.question"),
			Translator.String("supporter.features.backup.load.overwrite.history.yes"),
			Translator.String("supporter.features.backup.load.overwrite.history.no"));

		/// <summary>
		/// Liked-list counterpart of askOverwriteHistory, using the same dialog with its own texts.
		/// </summary>
		private Task<bool> askOverwriteLiked() => askOverwrite(
			Translator.String("supporter.features.backup.load.overwrite.liked.question"),
			Translator.String("supporter.features.backup.load.overwrite.liked.yes"),
			Translator.String("supporter.features.backup.load.overwrite.liked.no"));

		/// <summary>
		/// The yes button sets the flag and the no button has no action, so any way of closing
		/// except yes returns false. The flag is read only after the dialog has been awaited.
		/// </summary>
		private static async Task<bool> askOverwrite(string question, string yes, string no)
		{
			bool overWrite = false;
			await MessageBox.ShowAsync(ELRIBEX.Components.DialogParameters.Create(
				question,
				ELRIBEX.Components.DialogButton.String(yes, () => { overWrite = true; }),
				ELRIBEX.Components.DialogButton.String(no)));
			return overWrite;
		}

		private void SetState(BackupPage.State state)
		{
			parent?.SetWait(state);
		}
	}
}
