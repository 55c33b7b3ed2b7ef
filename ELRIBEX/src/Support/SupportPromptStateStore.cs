/*
 * Provides one lazily created store. On first use it loads the prompt state from an encrypted file
 * in the data folder, and it falls back to defaults when loading yields null. State hands out the
 * live object that callers change, and SaveState writes that same object to disk.
 */
using System.IO;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Helpers;

namespace ELRIBEX.Support
{
    public sealed class SupportPromptStateStore : EncryptedFile<SupportPromptState>
    {
        private static SupportPromptStateStore? _instance;
        public static SupportPromptStateStore Instance => _instance ??= new SupportPromptStateStore();

        private SupportPromptState _state;

        private SupportPromptStateStore()
        {
            _state = Load() ?? new SupportPromptState();
        }

        public SupportPromptState State => _state;

        public void SaveState() => Save(_state);

        protected override string GetEncrptionKey() => "ENCRYPTION_KEY_PLACEHOLDER";
        protected override string GetSaveFilePath() => Path.Combine(Files.DataFolder, "support_prompt_state.dat");

        protected override SupportPromptState? GetSaveData() => _state;
    }
}
