// Stand-in for the Revit API (the host application), not Revit itself: plain in-memory types with
// the members the add-in calls, so it builds and runs without Revit. This file: commands, UI
// documents, the task dialog (no screen: it prints and answers from a queue) and attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; private set; }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; private set; }
    }

    /// <summary>The session; ActiveUIDocument is null when no document is open.</summary>
    public class UIApplication
    {
        private readonly ApplicationServices.Application _app;
        /// <summary>
        /// Revit builds a UIApplication from an Application. This stub takes the active UIDocument
        /// instead, or null for no open document, and points that document back at the new session.
        /// </summary>
        public UIApplication(UIDocument activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
            _app = activeUIDocument == null ? new ApplicationServices.Application() : activeUIDocument.Document.Application;
            if (activeUIDocument != null) activeUIDocument.UIApp = this;
        }
        public UIDocument ActiveUIDocument { get; private set; }
        public ApplicationServices.Application Application { get { return _app; } }
    }

    public class UIDocument
    {
        internal UIApplication UIApp;
        public UIDocument(Document document) { Document = document; Selection = new Autodesk.Revit.UI.Selection.Selection(document); }
        public Document Document { get; private set; }
        public UIApplication Application { get { return UIApp ?? new UIApplication(this); } }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; private set; }
    }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogIcon { TaskDialogIconNone, TaskDialogIconWarning, TaskDialogIconError, TaskDialogIconInformation, TaskDialogIconShield }

    /// <summary>
    /// Has no screen: Show prints what it would show to the console and answers from a queue that
    /// only a test's or example's own call to QueueAnswer fills. With the queue empty the answer is
    /// the first command link, else the default button, else the first common button, else Ok.
    /// </summary>
    public class TaskDialog
    {
        private static readonly Queue<TaskDialogResult> Answers = new Queue<TaskDialogResult>();
        private readonly List<KeyValuePair<TaskDialogCommandLinkId, string>> _links = new List<KeyValuePair<TaskDialogCommandLinkId, string>>();

        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }
        /// <summary>
        /// Show stores both of these but ignores them, as it ignores MainIcon. In Revit,
        /// AllowCancellation lets Escape or the close box cancel the dialog, and TitleAutoPrefix
        /// puts the add-in's name in front of the title.
        /// </summary>
        public bool AllowCancellation { get; set; } = true;
        public bool TitleAutoPrefix { get; set; } = true;

        public static void QueueAnswer(TaskDialogResult answer) { lock (Answers) Answers.Enqueue(answer); }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) { AddCommandLink(id, mainContent, null); }
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent)
        {
            _links.RemoveAll(l => l.Key == id);
            _links.Add(new KeyValuePair<TaskDialogCommandLinkId, string>(id, mainContent + (string.IsNullOrEmpty(supportingContent) ? "" : " (" + supportingContent + ")")));
        }

        public TaskDialogResult Show()
        {
            Console.WriteLine("[TaskDialog] " + Title);
            foreach (string s in new[] { MainInstruction, MainContent, ExpandedContent })
                if (!string.IsNullOrEmpty(s)) Console.WriteLine("  " + s);
            foreach (var l in _links) Console.WriteLine("  [" + l.Key + "] " + l.Value);
            if (CommonButtons != TaskDialogCommonButtons.None) Console.WriteLine("  Buttons: " + CommonButtons);

            TaskDialogResult answer;
            bool queued;
            lock (Answers) { queued = Answers.Count > 0; answer = queued ? Answers.Dequeue() : TaskDialogResult.None; }
            if (!queued)
            {
                var buttons = new[] { TaskDialogCommonButtons.Ok, TaskDialogCommonButtons.Yes, TaskDialogCommonButtons.No, TaskDialogCommonButtons.Cancel, TaskDialogCommonButtons.Retry, TaskDialogCommonButtons.Close }
                    .Where(b => (CommonButtons & b) != 0).Select(b => (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), b.ToString())).ToList();
                if (_links.Count > 0) answer = (TaskDialogResult)(int)_links[0].Key;
                else if (DefaultButton != TaskDialogResult.None && buttons.Contains(DefaultButton)) answer = DefaultButton;
                else answer = buttons.Count > 0 ? buttons[0] : TaskDialogResult.Ok;
            }
            Console.WriteLine("  -> " + answer);
            return answer;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = TaskDialogCommonButtons.Close }.Show();
        }

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
        }
    }

    /// <summary>In the host a control that renders a view; here an empty WPF control naming it.</summary>
    public class PreviewControl : System.Windows.Controls.ContentControl
    {
        public PreviewControl(Document document, ElementId viewId) { UIView = document.GetElement(viewId) as View; }
        internal View UIView { get; private set; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The document's selection; every UIDocument of one document shares it.</summary>
    public class Selection
    {
        private readonly Document _doc;
        internal Selection(Document doc) { _doc = doc; }
        public void SetElementIds(ICollection<ElementId> elementIds) { _doc.Selection.Clear(); _doc.Selection.AddRange(elementIds); }
        public ICollection<ElementId> GetElementIds() { return _doc.Selection.ToList(); }
    }
}
