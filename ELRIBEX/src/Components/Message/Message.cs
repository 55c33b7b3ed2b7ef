/*
 * Defines in-app notification messages and runs the startup pass that shows them. A Message holds
 * plain text, translatable text or XAML, along with a type, two buttons and a target app version.
 * MessageManager waits for the messages StartDataGetter delivers and filters them with
 * UpdateEx.IsNewer against the app version and the list of ids already shown. It hands the rest to
 * the main window, saves the ids of those shown to a JSON file in the data folder, and posts each
 * shown message's result as an analytics event.
 */
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.MRA_Backend.Types;
using ELRIBEX.Components.Scripts.UpdateSc;
using Newtonsoft.Json;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ELRIBEX.Components.Message
{
    public class Message
    {
        /// <summary>
        /// Key used to remember a message as shown. The factory methods fill in a new GUID when
        /// none is given, so such a message never matches an id saved on an earlier run.
        /// </summary>
        public string id;
        public DateTime SentDate;
        /// <summary>
        /// Compared with App.Version in MessageManager.Run to decide whether the message is kept.
        /// </summary>
        public Scripts.UpdateSc.Version version;
        public MessageType type;
        public bool leftPrimary;
        public ButtonData leftButton;
        public ButtonData rightButton;

        public string MessageContent;
        public bool isContentXaml;
        public bool isContentTranslatable;

        /// <summary>
        /// Private, so code outside this class can create messages only through the factory methods
        /// below.
        /// </summary>
        private Message() { }

        /// <summary>
        /// Message to confirm a action
        /// </summary>
        /// <param name="leftButton">The left button, return value: <see langword="true"/> marks as consumed, <see langword="false"/> marks as not consumed</param>
        /// <param name="rightButton">The right button, return value: <see langword="true"/> marks as consumed, <see langword="false"/> marks as not consumed</param>
        public static Message ConfirmationMessage(string messageContent, bool isXaml, ButtonData leftButton, ButtonData rightButton, bool isLeftPrimary, string id = null)
            => new Message { id = id ?? Guid.NewGuid().ToString(), version = App.Version, type = MessageType.Confirmation, rightButton = rightButton, leftButton = leftButton, leftPrimary = isLeftPrimary, MessageContent = messageContent, isContentXaml = isXaml, SentDate = DateTime.Now };

        /// <summary>
        /// Fills the same fields as ConfirmationMessage. The only difference is that the type is
        /// set to Dialog.
        /// </summary>
        public static Message DialogMessage(string messageContent, bool isXaml, ButtonData leftButton, ButtonData rightButton, bool isLeftPrimary, string id = null)
            => new Message { id = id ?? Guid.NewGuid().ToString(), version = App.Version, type = MessageType.Dialog, rightButton = rightButton, leftButton = leftButton, leftPrimary = isLeftPrimary, MessageContent = messageContent, isContentXaml = isXaml, SentDate = DateTime.Now };
        
        /// <summary>
        /// Builds the UI element for the content. XAML is parsed into an object, and text becomes a
        /// TextBlock that is translated when flagged. Null content and XAML that fails to parse
        /// both give null, so callers must handle a missing element.
        /// </summary>
        internal object GetContent()
        {
            if (MessageContent != null)
            {
                if (isContentXaml)
                {
                    try
                    {
                        return XamlReader.Parse(MessageContent);
                    }
                    catch (Exception) {}
                }
                else
                {
                    return new TextBlock
                    {
                        Text = isContentTranslatable ? Lepo.i18n.Translator.String(MessageContent) : MessageContent
                    };
                }
            }

            return null;
        }

        public class ButtonData
        {
            public string Text;
            public bool Translatable;
            public ButtonAction OnClick;
            public object OnClickData;
            /// <summary>
            /// Returns whether the click consumes the message. CloseMessage always does. OpenUrl
            /// does only when OnClickData is a string, so a non-string payload or an exception
            /// while opening gives false.
            /// </summary>
            public bool Click()
            {
                try
                {
                    switch (OnClick)
                    {
                        case ButtonAction.CloseMessage: return true;
                        case ButtonAction.OpenUrl:
                            {
                                if (OnClickData is string url)
                                {
                                    Scripts.Misc.OpenUrl(url);
                                    return true;
                                }
                            }
                            break;
                    }
                }
                catch { }

                return false;
            }

            /// <summary>
            /// Buttons can be created only through CloseButton and OpenUrlButton.
            /// </summary>
            private ButtonData()
            {
                
            }

            public static ButtonData CloseButton(string text, bool translateable)
                => new ButtonData { OnClick = ButtonAction.CloseMessage, Text = text, Translatable = translateable };
            
            public static ButtonData OpenUrlButton(string text, bool translateable, string url)
                => new ButtonData { OnClick = ButtonAction.OpenUrl, Text = text, OnClickData = url, Translatable = translateable };

            /// <summary>
            /// Translatable text is passed through the translator. Other text is shown unchanged.
            /// </summary>
            internal string GetText() => Translatable ? Lepo.i18n.Translator.String(Text) : Text;

            public enum ButtonAction
            {
                /// <summary>
                /// Close the message
                /// </summary>
                CloseMessage,

                /// <summary>
                /// Open a url: urlToOpen (String)
                /// </summary>
                OpenUrl
            }
        }

        /// <summary>
        /// A Message Type that the user can confirm
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// A Message Type that the user can confirm
            /// </summary>
            Confirmation,

            /// <summary>
            /// A Message Type that the user can Interact with
            /// </summary>
            Dialog
        }
    }

    public class MessageManager
    {
        #region This file saves all shown messages to prevent showing them to the user again 
        /// <summary>
        /// Loaded once into a list of ids in Run, extended with newly shown ids and written back at
        /// the end of the pass.
        /// </summary>
        private static SaveFile<List<string>> showed = new SaveFile<List<string>>(Path.Combine(Files.DataFolder, "showed_notifications.json"));
        #endregion

        private static MessageManager instance;
        /// <summary>
        /// The first access builds an instance whose constructor stores itself, and later accesses
        /// return that stored one. A second constructor call leaves the stored instance unchanged.
        /// </summary>
        public static MessageManager Instance => instance ?? new MessageManager();
        /// <summary>
        /// Completed by OnMessageGet. Run creates a fresh source each time, so Getmessages waits on
        /// the current run's delivery.
        /// </summary>
        private TaskCompletionSource<List<Message>> taskCompletionSource;

        private MessageManager()
        {
            if (instance != null)
                return;

            instance = this;
        }

        /// <summary>
        /// TrySetResult ignores any delivery after the first, so repeated callbacks do not throw.
        /// </summary>
        private void OnMessageGet(object sender, StartDataGetter.Root e)
        {
            taskCompletionSource?.TrySetResult(e.messages);
        }

        public async Task Run()
        {
            // Created before Register so that OnMessageGet has a source to complete whenever it is
            // called.
            taskCompletionSource = new TaskCompletionSource<List<Message>>();
            StartDataGetter.Instance.Register(StartDataGetter.DataType.Messages, OnMessageGet);
            var data = await Getmessages();
            // With no messages there is nothing to show, save or report.
            if (data == null || data.Count == 0)
                return;

            var loaded = showed.GetLoadedData() ?? new();
            // Keeps messages that pass the version check and whose id is not already in the shown
            // list.
            data = [.. data.Where(x => !UpdateEx.IsNewer(App.Version, x.version) && !loaded.Contains(x.id))];

            // Results come back as key/value pairs, and the key is what gets saved as shown.
            var res = await MainWindow.Instance.RunAllMessages([.. data]); // Process all
            List<MainWindowNew.MessageResult> showMs = [];
            foreach (var result in res)
            {
                // Only messages that were actually shown and not yet recorded are saved and
                // reported, so a message that was not shown can still appear on a later run.
                if (result.Value.Showed && !loaded.Contains(result.Value.Id))
                {
                    showMs.Add(result.Value);
                    loaded.Add(result.Key);
                }
            }

            // Saved even when nothing new was shown.
            showed.SetSaveData(loaded, true);
            var pData = firebase.Analytics.PostData.New();

            foreach (var m in showMs)
            {
                if (!m.Showed) continue;
                // Each event carries the message id and its result.
                pData.Add(firebase.Analytics.EventData.New("notification_report", (m.Id, m.Result)));
            }

            // The analytics post is skipped when no event was added.
            if (pData.Events != null && pData.Events.Count > 0)
                await firebase.Analytics.PostAsync(pData);
        }

        private IEnumerable<Message> StaticInfos()
        {
            yield break;
        }
        
        /// <summary>
        /// Starts from the built-in list, which yields none, and appends whatever StartDataGetter
        /// delivered. An exception from the awaited task is swallowed, so the built-in list is
        /// still returned.
        /// </summary>
        private async Task<List<Message>> Getmessages()
        {
            var statics = StaticInfos().ToList();
            try
            {
                var results = await taskCompletionSource.Task;
                if (results != null)
                    statics.AddRange(results);
            }
            catch (Exception)
            {
            }

            return statics;
        }

        private static async Task<List<Message>> GetMessegesFromUrl()
        {
            return await StartDataGetter.Instance.GetMessages(false);
        }
    }
}
