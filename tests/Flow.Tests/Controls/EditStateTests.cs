using Flow.Controls.View.RecordDisplay;
using Xunit;

namespace Flow.Tests.Controls
{
    /// <summary>
    /// The navigator and the edit button strip raise View, Add, Edit, Delete, Save and Cancel; each
    /// panel that handles them switches on its own names for those six states.
    /// </summary>
    public class EditStateTests
    {
        [Theory]
        [InlineData(EditState.MoveToSubject, EditState.AddNew, EditState.EditCurrent, EditState.DeletePrompt, EditState.Save, EditState.Cancel)]
        [InlineData(EditState.Browse, EditState.AddNew, EditState.Edit, EditState.Delete, EditState.Save, EditState.Cancel)]
        [InlineData(EditState.Browsing, EditState.Adding, EditState.Editing, EditState.ConfirmingDelete, EditState.Saving, EditState.Cancelling)]
        [InlineData(EditState.SelectingItems, EditState.AddingItem, EditState.EditingItem, EditState.DeletingItem, EditState.Saving, EditState.Cancelling)]
        [InlineData(EditState.Viewing, EditState.New, EditState.Editing, EditState.ConfirmDelete, EditState.Confirm, EditState.Cancel)]
        [InlineData(EditState.NotEditable, EditState.Add, EditState.Edit, EditState.ConfirmDelete, EditState.Save, EditState.Cancel)]
        [InlineData(EditState.Ready, EditState.Create, EditState.Edit, EditState.Delete, EditState.Save, EditState.Cancel)]
        public void EachPanelsNamesAreTheStatesTheDisplaysRaise(EditState view, EditState add, EditState edit, EditState delete, EditState save, EditState cancel)
        {
            Assert.Equal(
                new[] { EditState.View, EditState.Add, EditState.Edit, EditState.Delete, EditState.Save, EditState.Cancel },
                new[] { view, add, edit, delete, save, cancel });
        }
    }
}
