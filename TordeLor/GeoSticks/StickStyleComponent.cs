/*
 * Defines the parts a geostick style is built from: an abstract base that carries an identifier, a
 * display name and an ordering number, and three concrete kinds for text labels, lines and block
 * insertions. Each concrete kind reports a fixed ComponentType string ("Text", "Line" or
 * "BlockInsertion") that tells the kinds apart without a type check. All properties are bindable
 * and notify through SetProperty. Constructors assign defaults straight to the backing fields, so
 * building a component raises no change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;

namespace TordeLor.GeoSticks
{
    #region Stick Style Components

    /// <summary>
    /// Base component type for GeoStickStyle
    /// </summary>
    public abstract class StickStyleComponent : ObservableObject
    {
        private string _id;
        private string _name;
        private int _order;

        public string ID
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Order is a plain number; nothing here keeps the values unique or contiguous across
        /// components.
        /// </summary>
        public int Order
        {
            get => _order;
            set => SetProperty(ref _order, value);
        }

        /// <summary>
        /// Each subclass returns a constant, so the value never changes for a given instance.
        /// </summary>
        public abstract string ComponentType { get; }

        protected StickStyleComponent()
        {
            // Each new component gets a fresh GUID string as its ID. The ID setter still lets
            // other code replace it.
            _id = Guid.NewGuid().ToString();
        }
    }

    /// <summary>
    /// Text label component for style
    /// </summary>
    public class TextComponent : StickStyleComponent
    {
        private string _label;
        private string _color;
        private string _textStyle;
        private double _size;
        private double _offsetX;
        private double _offsetY;
        private double _rotation;
        private TextAttachmentPoint _attachmentPoint;
        private TextJustification _justification;

        public override string ComponentType => "Text";

        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        public string Color
        {
            get => _color;
            set => SetProperty(ref _color, value);
        }

        public string TextStyle
        {
            get => _textStyle;
            set => SetProperty(ref _textStyle, value);
        }

        public double Size
        {
            get => _size;
            set => SetProperty(ref _size, value);
        }

        public double OffsetX
        {
            get => _offsetX;
            set => SetProperty(ref _offsetX, value);
        }

        public double OffsetY
        {
            get => _offsetY;
            set => SetProperty(ref _offsetY, value);
        }

        public double Rotation
        {
            get => _rotation;
            set => SetProperty(ref _rotation, value);
        }

        public TextAttachmentPoint AttachmentPoint
        {
            get => _attachmentPoint;
            set => SetProperty(ref _attachmentPoint, value);
        }

        public TextJustification Justification
        {
            get => _justification;
            set => SetProperty(ref _justification, value);
        }

        public TextComponent()
        {
            _label = "Label";
            // Colors are stored as hex text and default to black.
            _color = "#000000";
            _textStyle = "Standard";
            _size = 2.5;
            _offsetX = 0;
            _offsetY = 0;
            _rotation = 0;
            // Attachment point and justification both default to middle-left.
            _attachmentPoint = TextAttachmentPoint.MiddleLeft;
            _justification = TextJustification.MiddleLeft;
        }
    }

    /// <summary>
    /// Line component for style
    /// </summary>
    public class LineComponent : StickStyleComponent
    {
        private string _color;
        private double _lineWeight;
        private string _lineType;
        private double _startOffsetX;
        private double _startOffsetY;
        private double _length;
        private double _rotation;

        public override string ComponentType => "Line";

        public string Color
        {
            get => _color;
            set => SetProperty(ref _color, value);
        }

        public double LineWeight
        {
            get => _lineWeight;
            set => SetProperty(ref _lineWeight, value);
        }

        public string LineType
        {
            get => _lineType;
            set => SetProperty(ref _lineType, value);
        }

        public double StartOffsetX
        {
            get => _startOffsetX;
            set => SetProperty(ref _startOffsetX, value);
        }

        public double StartOffsetY
        {
            get => _startOffsetY;
            set => SetProperty(ref _startOffsetY, value);
        }

        public double Length
        {
            get => _length;
            set => SetProperty(ref _length, value);
        }

        public double Rotation
        {
            get => _rotation;
            set => SetProperty(ref _rotation, value);
        }

        public LineComponent()
        {
            _color = "#000000";
            _lineWeight = 0.25;
            _lineType = "Continuous";
            _startOffsetX = 0;
            _startOffsetY = 0;
            // A new line starts with length 10 and zero rotation, from a start offset of 0,0.
            _length = 10;
            _rotation = 0;
        }
    }

    /// <summary>
    /// Block insertion component for style
    /// </summary>
    public class BlockInsertionComponent : StickStyleComponent
    {
        private string _blockName;
        private double _insertOffsetX;
        private double _insertOffsetY;
        private double _scaleX;
        private double _scaleY;
        private double _rotation;

        public override string ComponentType => "BlockInsertion";

        public string BlockName
        {
            get => _blockName;
            set => SetProperty(ref _blockName, value);
        }

        public double InsertOffsetX
        {
            get => _insertOffsetX;
            set => SetProperty(ref _insertOffsetX, value);
        }

        public double InsertOffsetY
        {
            get => _insertOffsetY;
            set => SetProperty(ref _insertOffsetY, value);
        }

        public double ScaleX
        {
            get => _scaleX;
            set => SetProperty(ref _scaleX, value);
        }

        public double ScaleY
        {
            get => _scaleY;
            set => SetProperty(ref _scaleY, value);
        }

        public double Rotation
        {
            get => _rotation;
            set => SetProperty(ref _rotation, value);
        }

        public BlockInsertionComponent()
        {
            // A new insertion has no block chosen yet, unit scale on both axes, and no offset or
            // rotation.
            _blockName = "";
            _insertOffsetX = 0;
            _insertOffsetY = 0;
            _scaleX = 1;
            _scaleY = 1;
            _rotation = 0;
        }
    }

    #endregion
}
