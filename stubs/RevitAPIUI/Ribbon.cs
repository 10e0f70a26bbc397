// Stand-in for Revit's API (RevitAPIUI.dll), the host program: a plain in-memory model of the members this add-in calls.
using System.Windows.Media;

namespace Autodesk.Revit.UI;

// Images are kept in object fields, so items without images work where WPF cannot be loaded.

public enum Tab { AddIns, Analyze }

/// <summary>
/// Revit's enum has more item kinds, such as pulldown and split buttons and text boxes; this stub
/// defines and builds only these two.
/// </summary>
public enum RibbonItemType { PushButton, ComboBox }

public class RibbonPanel
{
    private readonly List<RibbonItem> items = new();

    internal RibbonPanel(string name)
    {
        Name = name;
        Title = name;
    }

    public string Name { get; }
    public string Title { get; set; }
    public bool Enabled { get; set; } = true;
    public bool Visible { get; set; } = true;

    // Host side: how many separators were added.
    public int SeparatorCount { get; private set; }

    public RibbonItem AddItem(RibbonItemData itemData)
    {
        if (itemData == null) throw new ArgumentNullException(nameof(itemData));
        if (string.IsNullOrWhiteSpace(itemData.Name) || items.Any(i => i.Name == itemData.Name))
            throw new ArgumentException($"Item name '{itemData.Name}' is empty or already used in panel '{Name}'.", nameof(itemData));
        RibbonItem item = itemData switch
        {
            PushButtonData data => new PushButton(data),
            ComboBoxData data => new ComboBox(data),
            _ => throw new ArgumentException($"Cannot add {itemData.GetType().Name} to a panel.", nameof(itemData)),
        };
        items.Add(item);
        return item;
    }

    public void AddSeparator() => SeparatorCount++;

    public IList<RibbonItem> GetItems() => items.ToList();
}

public abstract class RibbonItemData
{
    private protected RibbonItemData(string name) { Name = name; }

    internal object toolTipImage;

    public string Name { get; set; }
    public string ToolTip { get; set; }
    public string LongDescription { get; set; }
    public ImageSource ToolTipImage { get => (ImageSource)toolTipImage; set => toolTipImage = value; }
}

public abstract class ButtonData : RibbonItemData
{
    private protected ButtonData(string name, string text) : base(name) { Text = text; }

    internal object image, largeImage;

    public string Text { get; set; }
    public ImageSource Image { get => (ImageSource)image; set => image = value; }
    public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }
}

public class PushButtonData : ButtonData
{
    public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
    {
        AssemblyName = assemblyName;
        ClassName = className;
    }

    public string AssemblyName { get; set; }
    public string ClassName { get; set; }
    public string AvailabilityClassName { get; set; }
}

public class ComboBoxData : RibbonItemData
{
    public ComboBoxData(string name) : base(name) { }
}

public class ComboBoxMemberData
{
    public ComboBoxMemberData(string name, string text)
    {
        Name = name;
        Text = text;
    }

    public string Name { get; set; }
    public string Text { get; set; }
    internal object image;

    public string GroupName { get; set; }
    public string ToolTip { get; set; }
    public ImageSource Image { get => (ImageSource)image; set => image = value; }
}

public abstract class RibbonItem
{
    private protected RibbonItem(RibbonItemData data, string itemText)
    {
        Name = data.Name;
        ItemText = itemText;
        ToolTip = data.ToolTip;
        LongDescription = data.LongDescription;
        toolTipImage = data.toolTipImage;
    }

    private object toolTipImage;

    public string Name { get; }
    public string ItemText { get; set; }
    public bool Enabled { get; set; } = true;
    public bool Visible { get; set; } = true;
    public string ToolTip { get; set; }
    public string LongDescription { get; set; }
    public ImageSource ToolTipImage { get => (ImageSource)toolTipImage; set => toolTipImage = value; }
    public abstract RibbonItemType ItemType { get; }
}

public class PushButton : RibbonItem
{
    internal PushButton(PushButtonData data) : base(data, data.Text)
    {
        image = data.image;
        largeImage = data.largeImage;
        AssemblyName = data.AssemblyName;
        ClassName = data.ClassName;
        AvailabilityClassName = data.AvailabilityClassName;
    }

    private object image, largeImage;

    public override RibbonItemType ItemType => RibbonItemType.PushButton;
    public ImageSource Image { get => (ImageSource)image; set => image = value; }
    public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }
    public string AssemblyName { get; set; }
    public string ClassName { get; set; }
    public string AvailabilityClassName { get; set; }
}

// The first member added becomes Current; setting Current to another member raises CurrentChanged.
public class ComboBox : RibbonItem
{
    private readonly List<ComboBoxMember> members = new();
    private ComboBoxMember current;

    internal ComboBox(ComboBoxData data) : base(data, data.Name) { }

    public override RibbonItemType ItemType => RibbonItemType.ComboBox;

    public event EventHandler<ComboBoxCurrentChangedEventArgs> CurrentChanged;

    public ComboBoxMember Current
    {
        get => current;
        set
        {
            if (value != null && !members.Contains(value)) throw new ArgumentException("The member does not belong to this combo box.", nameof(value));
            if (value == current) return;
            var old = current;
            current = value;
            CurrentChanged?.Invoke(this, new ComboBoxCurrentChangedEventArgs(old, value));
        }
    }

    public ComboBoxMember AddItem(ComboBoxMemberData memberData)
    {
        if (memberData == null) throw new ArgumentNullException(nameof(memberData));
        if (string.IsNullOrWhiteSpace(memberData.Name) || members.Any(m => m.Name == memberData.Name))
            throw new ArgumentException($"Member name '{memberData.Name}' is empty or already used.", nameof(memberData));
        var member = new ComboBoxMember(memberData);
        members.Add(member);
        current ??= member;
        return member;
    }

    public IList<ComboBoxMember> GetItems() => members.ToList();
}

public class ComboBoxMember
{
    internal ComboBoxMember(ComboBoxMemberData data)
    {
        Name = data.Name;
        ItemText = data.Text;
        GroupName = data.GroupName;
        ToolTip = data.ToolTip;
        image = data.image;
    }

    private object image;

    public string Name { get; }
    public string ItemText { get; set; }
    public string GroupName { get; }
    public string ToolTip { get; set; }
    public ImageSource Image { get => (ImageSource)image; set => image = value; }
}

public class ComboBoxCurrentChangedEventArgs : EventArgs
{
    public ComboBoxCurrentChangedEventArgs(ComboBoxMember oldValue, ComboBoxMember newValue)
    {
        OldValue = oldValue;
        NewValue = newValue;
    }

    public ComboBoxMember OldValue { get; }
    public ComboBoxMember NewValue { get; }
}

public class ComboBoxDropDownOpenedEventArgs : EventArgs { }

public class ComboBoxDropDownClosedEventArgs : EventArgs { }
