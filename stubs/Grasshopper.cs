// Stand-in of the Grasshopper host and GH_IO: documents, components, params and their sources, solving,
// the special objects the plug-in drops, attributes, canvas, mouse events and menus. Not Grasshopper itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Font = System.Drawing.Font;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace GH_IO.Serialization
{
    public interface GH_IReader { }
}

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list }
    public enum GH_RuntimeMessageLevel { Error }

    public interface IGH_Attributes
    {
        PointF Pivot { get; set; }
        RectangleF Bounds { get; }
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
    }

    public interface IGH_Component
    {
        void ExpireSolution(bool recompute);
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    /// <summary>What the host hands to the preview calls.</summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display) { Display = display; }
        public DisplayPipeline Display { get; }
    }

    public class GH_PreviewUtil
    {
        public void Redraw() { }
    }

    public static class GH_FontServer
    {
        public static readonly Font Standard = new Font(FontFamily.GenericSansSerif, 8f);
    }

    public class GH_Document
    {
        public readonly List<GH_DocumentObject> Objects = new List<GH_DocumentObject>();

        public bool AddObject(GH_DocumentObject obj, bool update, int index)
        {
            if (obj.Attributes == null) obj.CreateAttributes();
            obj.document = this;
            Objects.Add(obj);
            obj.Attributes.PerformLayout();
            obj.AddedToDocument(this);
            return true;
        }
    }

    public abstract class GH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        internal GH_Document document;
        public string Name { get; set; }
        public string NickName { get; set; }
        public IGH_Attributes Attributes { get { return m_attributes; } }

        public virtual void CreateAttributes() { m_attributes = new GH_Attributes(this); }
        public GH_Document OnPingDocument() { return document; }
        public virtual void AddedToDocument(GH_Document document) { }
        public virtual bool Read(GH_IO.Serialization.GH_IReader reader) { return true; }
        public virtual void ExpireSolution(bool recompute) { }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click)
        {
            var item = new ToolStripMenuItem(text, null, click);
            menu.Items.Add(item);
            return item;
        }
    }

    /// <summary>
    /// A param: a component's input or output, or a free object on the canvas. An input takes the data
    /// of its sources, or else its persistent data; an output holds what the solve set.
    /// </summary>
    public class GH_Param : GH_DocumentObject
    {
        public GH_Component Owner;
        public bool Optional;
        public readonly List<GH_Param> Sources = new List<GH_Param>();
        public List<object> PersistentData = new List<object>();
        public List<object> VolatileData = new List<object>();

        public void AddSource(GH_Param source) { Sources.Add(source); }
        public void SetPersistentData(params object[] values) { PersistentData = values.ToList(); }
        public virtual IEnumerable<object> Data { get { return VolatileData; } }
        internal void CollectData()
        {
            VolatileData = (Sources.Count > 0 ? Sources.SelectMany(s => s.Data) : PersistentData).ToList();
        }
    }

    public class GH_ComponentParamServer
    {
        public readonly List<GH_Param> Input = new List<GH_Param>();
        public readonly List<GH_Param> Output = new List<GH_Param>();
    }

    public abstract class GH_ParamManager
    {
        readonly GH_Component owner;
        readonly List<GH_Param> list;
        internal GH_ParamManager(GH_Component owner, List<GH_Param> list) { this.owner = owner; this.list = list; }
        public GH_Param this[int index] { get { return list[index]; } }

        int Add(string name, string nickname, object @default)
        {
            var p = new GH_Param { Name = name, NickName = nickname, Owner = owner };
            p.CreateAttributes();
            if (@default != null) p.PersistentData.Add(@default);
            list.Add(p);
            return list.Count - 1;
        }
        /// <summary>
        /// Description and access are dropped here. In Grasshopper the access decides whether
        /// SolveInstance runs once per item or once per list, while this stub solves once and
        /// GetData takes only the first item.
        /// </summary>
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default = null) { return Add(name, nickname, @default); }
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double? @default = null) { return Add(name, nickname, @default); }
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int? @default = null) { return Add(name, nickname, @default); }
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool? @default = null) { return Add(name, nickname, @default); }
        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, null); }
        public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, null); }
        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, null); }
        public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, null); }
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, null); }
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { }
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        void DisableGapLogic();
    }

    class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_Component component;
        public GH_DataAccess(GH_Component component) { this.component = component; }

        /// <summary>Geometry is handed out as a copy, so that a component never changes its source's data.</summary>
        static bool Convert<T>(object value, out T result)
        {
            if (value is GeometryBase geometry) value = geometry.Duplicate();
            result = default(T);
            if (value == null || value is T)
            {
                result = (T)value;
                return true;
            }
            try
            {
                result = (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception) { return false; }
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var data = component.Params.Input[index].VolatileData;
            if (data.Count == 0 || !Convert(data[0], out T value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var data = component.Params.Input[index].VolatileData;
            if (data.Count == 0) return false;
            foreach (var item in data)
                if (Convert(item, out T value)) list.Add(value);
            return true;
        }

        public bool SetData(int index, object data)
        {
            component.Params.Output[index].VolatileData = new List<object> { data };
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            component.Params.Output[index].VolatileData = data.Cast<object>().ToList();
            return true;
        }

        public void DisableGapLogic() { }
    }

    public abstract class GH_Component : GH_DocumentObject, IGH_Component
    {
        public readonly GH_ComponentParamServer Params = new GH_ComponentParamServer();
        readonly List<(GH_RuntimeMessageLevel Level, string Text)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            // The constructor drops description, category and subCategory; Grasshopper keeps them
            // and uses category and subCategory to place the component on its toolbar tabs.
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual Bitmap Icon { get { return null; } }
        public abstract Guid ComponentGuid { get; }
        public virtual bool IsBakeCapable { get { return false; } }
        public virtual void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) { }
        public virtual void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids) { }
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

        public override void CreateAttributes() { m_attributes = new GH_ComponentAttributes(this); }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) { messages.Add((level, text)); }
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return messages.Where(m => m.Level == level).Select(m => m.Text).ToList();
        }

        /// <summary>Solves now: first the components the inputs draw from, then SolveInstance once.</summary>
        public override void ExpireSolution(bool recompute)
        {
            // This stub solves at once, recursing into the upstream owners first, and leaves
            // downstream components alone. Grasshopper's ExpireSolution instead marks this object
            // and everything downstream as expired and lets the document solve them.
            if (!recompute) return;
            foreach (var upstream in Params.Input.SelectMany(p => p.Sources).Select(s => s.Owner).Where(o => o != null).Distinct())
                upstream.ExpireSolution(true);
            foreach (var p in Params.Input) p.CollectData();
            foreach (var p in Params.Output) p.VolatileData = new List<object>();
            messages.Clear();
            SolveInstance(new GH_DataAccess(this));
        }
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public class GH_Attributes : IGH_Attributes
    {
        public readonly GH_DocumentObject DocObject;
        public GH_Attributes(GH_DocumentObject owner) { DocObject = owner; }
        public PointF Pivot { get; set; }
        public RectangleF Bounds { get; set; }

        public void PerformLayout() { Layout(); }
        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel) { Render(canvas, canvas.Graphics, channel); }

        /// <summary>A plain body at the pivot.</summary>
        protected virtual void Layout() { Bounds = new RectangleF(Pivot, new SizeF(120, 40)); }

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            var body = GH_Capsule.CreateTextCapsule(Bounds, Bounds, GH_Palette.Normal, DocObject.Name, GH_FontServer.Standard, 3, 0);
            body.Render(graphics, false, false, false);
            body.Dispose();
        }

        public virtual bool InvalidateCanvas(GH_Canvas canvas, GH_CanvasMouseEvent e) { return false; }
        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) { return GH_ObjectResponse.Ignore; }
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) { return GH_ObjectResponse.Ignore; }
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) { return GH_ObjectResponse.Ignore; }
    }

    public class GH_ComponentAttributes : GH_Attributes
    {
        public IGH_Component Owner { get; }
        public GH_ComponentAttributes(IGH_Component component) : base((GH_DocumentObject)component) { Owner = component; }

        /// <summary>A body with a row for each input on the left and each output on the right.</summary>
        protected override void Layout()
        {
            var c = (GH_Component)Owner;
            // The body has a fixed width of 240 and 20 pixels per row, whereas Grasshopper's
            // component attributes size the body to the names and the icon.
            Bounds = new RectangleF(Pivot, new SizeF(240, 20 * Math.Max(2, Math.Max(c.Params.Input.Count, c.Params.Output.Count))));
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            var c = (GH_Component)Owner;
            for (int i = 0; i < c.Params.Input.Count; i++)
                graphics.DrawString(c.Params.Input[i].Name, GH_FontServer.Standard, Brushes.Black, Pivot.X + 2, Pivot.Y + 3 + 20 * i);
            for (int i = 0; i < c.Params.Output.Count; i++)
                graphics.DrawString(c.Params.Output[i].Name, GH_FontServer.Standard, Brushes.Black, new RectangleF(Pivot.X + 120, Pivot.Y + 3 + 20 * i, 118, 20), new StringFormat { Alignment = StringAlignment.Far });
        }
    }
}

namespace Grasshopper.Kernel.Special
{
    public enum GH_ValueListMode { DropDown }

    public class GH_ValueListItem
    {
        public string Name;
        public string Expression;
        public bool Selected;
    }

    /// <summary>Sends the selected items' expressions: "text" as text, any other as a number.</summary>
    public class GH_ValueList : GH_Param
    {
        public GH_ValueListMode ListMode;
        public readonly List<GH_ValueListItem> ListItems = new List<GH_ValueListItem>();
        public override IEnumerable<object> Data
        {
            get
            {
                // Unquoted expressions are parsed as plain numbers and anything else throws a
                // FormatException, whereas Grasshopper evaluates each expression.
                return ListItems.Where(i => i.Selected).Select(i => i.Expression.StartsWith("\"") && i.Expression.EndsWith("\"")
                    ? (object)i.Expression.Substring(1, i.Expression.Length - 2)
                    : double.Parse(i.Expression, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>Shows its sources' data where it has sources, else sends its text (none when empty).</summary>
    public class GH_Panel : GH_Param
    {
        public string UserText = string.Empty;
        public override IEnumerable<object> Data
        {
            get { return Sources.Count > 0 ? Sources.SelectMany(s => s.Data) : UserText == string.Empty ? new object[0] : new object[] { UserText }; }
        }
    }

    public class GH_NumberSlider : GH_Param
    {
        public readonly Grasshopper.GUI.Base.GH_Slider Slider = new Grasshopper.GUI.Base.GH_Slider();
        public void SetSliderValue(decimal value) { Slider.Value = Math.Max(Slider.Minimum, Math.Min(Slider.Maximum, value)); }
        public override IEnumerable<object> Data { get { return new object[] { (double)Slider.Value }; } }
    }

    public class GH_BooleanToggle : GH_Param
    {
        public bool Value;
        public override IEnumerable<object> Data { get { return new object[] { Value }; } }
    }

    public class GH_ButtonObject : GH_Param { }

    public class GH_GradientControl : GH_DocumentObject
    {
        public Grasshopper.GUI.Gradient.GH_Gradient Gradient;
    }
}

namespace Grasshopper.GUI
{
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(PointF canvasLocation, MouseButtons button) { CanvasLocation = canvasLocation; Button = button; }
        public PointF CanvasLocation { get; }
        public MouseButtons Button { get; }
    }
}

namespace Grasshopper.GUI.Base
{
    public enum GH_SliderAccuracy { Float, Integer }

    public class GH_Slider
    {
        public decimal Minimum, Maximum, Value;
        public int DecimalPlaces;
        public GH_SliderAccuracy Type;
    }
}

namespace Grasshopper.GUI.Gradient
{
    public class GH_Gradient
    {
        /// <summary>
        /// Colours are dropped and only the grip count is kept, unlike Grasshopper's gradient,
        /// which stores a grip for each parameter and colour.
        /// </summary>
        public GH_Gradient(IEnumerable<double> parameters, IEnumerable<Color> colours) { GripCount = parameters.Count(); }
        public int GripCount { get; }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Objects }
    public enum GH_ObjectResponse { Ignore, Handled }
    public enum GH_Palette { Normal, Blue }

    /// <summary>The canvas the host draws on: the host gives it a Graphics.</summary>
    public class GH_Canvas
    {
        public Graphics Graphics;
        /// <summary>
        /// Does nothing in this stub; Grasshopper repaints the canvas.
        /// </summary>
        public void Invalidate() { }
    }

    /// <summary>A filled box with its text.</summary>
    public class GH_Capsule : IDisposable
    {
        RectangleF box;
        GH_Palette palette;
        string text;
        Font font;

        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text, Font font, int radius, int highlight)
        {
            // Textbox, radius and highlight are ignored, and the capsule is drawn as a plain
            // square-cornered box, unlike Grasshopper's rounded capsule.
            return new GH_Capsule { box = box, palette = palette, text = text, font = font };
        }

        public void Render(Graphics graphics, bool selected, bool locked, bool hidden)
        {
            graphics.FillRectangle(palette == GH_Palette.Blue ? Brushes.LightSkyBlue : Brushes.Gainsboro, box);
            graphics.DrawRectangle(Pens.DimGray, box.X, box.Y, box.Width, box.Height);
            graphics.DrawString(text, font, Brushes.Black, box, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
        }

        public void Dispose() { }
    }
}
