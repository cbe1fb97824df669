/*
 * Checks TaskManager.Execute with a ContextBaseGrid as the source of the context. A run appends
 * the context id to the task URL and holds the grid's DataContext until ReleaseContext is called.
 * A task that needs confirmation returns no URL and holds nothing until confirmed. A task given by
 * id alone must be registered, or the data layer is asked for it.
 */
using System;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class TaskManagerTests
    {
        [Fact]
        public void Execute_HoldsTheGridsContextUntilTheTaskPageReleasesIt()
        {
            var grid = new ContextBaseGrid();
            // The grid's DataContext is a SearchPageContext; the selected id marks which object
            // ends up held.
            var selection = (SearchPageContext)grid.DataContext;
            selection.SelectedObjects = new[] { Guid.NewGuid() };
            var task = new TaskInfo { ID = Guid.NewGuid(), Url = "/SPS/Tasks/Export.aspx?mode=xls" };

            TaskResult result = TaskManager.Instance.Execute(task, grid, false);

            // The task URL already has a query, so the context field is joined with &.
            Assert.Equal("/SPS/Tasks/Export.aspx?mode=xls&" + TaskManager.DataContextField + "=" + result.ContextID, result.Url);
            Assert.Same(selection, TaskManager.Instance.GetContext(result.ContextID));
            // A held context stays until it is released; GetContext then returns null.
            TaskManager.Instance.ReleaseContext(result.ContextID);
            Assert.Null(TaskManager.Instance.GetContext(result.ContextID));
        }

        /// <summary>
        /// Unconfirmed, the task asks, gives no URL and holds no context (empty id); confirmed, it
        /// runs.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void Execute_TaskNeedingConfirmationAsksFirst(bool confirmed, bool asks)
        {
            var task = new TaskInfo { ID = Guid.NewGuid(), Url = "/SPS/Tasks/Delete.aspx", ConfirmationRequired = true, ConfirmationText = "Delete?" };

            TaskResult result = TaskManager.Instance.Execute(task, new ContextBaseGrid(), confirmed);

            Assert.Equal(asks, result.ConfirmationRequired);
            Assert.Equal(asks, result.Url == null);
            Assert.Equal(asks, result.ContextID == Guid.Empty);
        }

        [Fact]
        public void Execute_UnregisteredTaskIsReadFromTheDataLayer_RegisteredTaskRuns()
        {
            // A task no one registered is read from the actions class by its id (here the data layer
            // stops: no database).
            var task = new TaskInfo { ID = Guid.NewGuid(), Url = "/SPS/Tasks/Open.aspx" };
            Assert.Throws<talnerex.SPS.DataLayer.SPSDataEngineException>(() => TaskManager.Instance.Execute(task.ID, new ContextBaseGrid(), false));

            // Once registered, the same id resolves without the data layer.
            TaskManager.Instance.RegisterTask(task);

            Assert.StartsWith("/SPS/Tasks/Open.aspx?", TaskManager.Instance.Execute(task.ID, new ContextBaseGrid(), false).Url);
        }
    }
}
