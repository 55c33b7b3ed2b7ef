/*
 * A selection page whose items must be ISelectableControl; it exposes its selectables and id-name
 * command pairs, and RunCommand takes a command's id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ELRIBEX.Components
{
    public interface ISelectionPage<T> : ISelectionPage where T : ISelectableControl
    {
        bool IsPageLoaded { get; }
        event EventHandler OnItemsLoaded;

        IEnumerable<T> GetSelectables();
        IEnumerable<(string id, string name)> GetCommands();

        void RunCommand(string id);
    }
}
