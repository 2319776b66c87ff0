/*
 * Draws a WPF preview of a stick style: a canvas that lays out text, line and block-insertion
 * components around a centred origin, scaled in pixels per foot. Setting Components, ShowGrid or
 * PreviewScale calls RenderPreview, which clears the canvas and rebuilds every shape from scratch,
 * so nothing survives between renders except the refresh button. Component edits and the refresh
 * button both force a redraw by lowering PreviewScale slightly and then restoring it on the
 * dispatcher, which runs the scale handler twice. World coordinates pass through
 * ConvertToCanvasPoint, which puts (0,0) at the canvas centre with Y pointing up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Components is read as a sequence and sorted by Order on each render. Its change callback
    /// only fires when a different collection instance is assigned, not when items are added to the
    /// same collection.
    /// </summary>
    public class StickStylePreviewCanvas : Canvas
    {
        // Dependency Properties
        public static readonly DependencyProperty ComponentsProperty = DependencyProperty.Register(
            nameof(Components), typeof(IEnumerable<StickStyleComponent>), typeof(StickStylePreviewCanvas),
            new PropertyMetadata(null, OnComponentsChanged));

        /// <summary>
        /// Defaults to true, so the background grid is drawn unless it is turned off.
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register(
            nameof(ShowGrid), typeof(bool), typeof(StickStylePreviewCanvas),
            new PropertyMetadata(true, OnShowGridChanged));

        /// <summary>
        /// Has no coerce or validate callback, so any double is accepted, including zero or
        /// negative values produced by callers.
        /// </summary>
        public static readonly DependencyProperty PreviewScaleProperty = DependencyProperty.Register(
            nameof(PreviewScale), typeof(double), typeof(StickStylePreviewCanvas),
            new PropertyMetadata(DefaultPreviewScale, OnPreviewScaleChanged));

        // Properties
        public IEnumerable<StickStyleComponent> Components
        {
            get => (IEnumerable<StickStyleComponent>)GetValue(ComponentsProperty);
            set => SetValue(ComponentsProperty, value);
        }

        public bool ShowGrid
        {
            get => (bool)GetValue(ShowGridProperty);
            set => SetValue(ShowGridProperty, value);
        }

        public double PreviewScale
        {
            get => (double)GetValue(PreviewScaleProperty);
            set => SetValue(PreviewScaleProperty, value);
        }

        // Constants
        private const double DefaultPreviewScale = 10; // pixels per foot
        /// <summary>
        /// Grid line spacing in pixels; the constructor also reuses it as the timer interval in
        /// milliseconds.
        /// </summary>
        private const double GridSpacing = 50;

        // Refresh timer for auto-refresh
        private System.Windows.Threading.DispatcherTimer _refreshTimer;

        /// <summary>
        /// Sets up rendering triggers only; the first real render waits for Loaded, when
        /// ActualWidth and ActualHeight are known.
        /// </summary>
        public StickStylePreviewCanvas()
        {
            // A non-null background lets the canvas receive hit tests over empty areas, so
            // MouseWheel fires anywhere on it, not just over drawn shapes.
            Background = Brushes.White;
            // Shapes placed outside the canvas, for example after zooming in, are cut off at its
            // edges instead of drawing over neighbouring controls.
            ClipToBounds = true;

            // Add mouse wheel zoom
            MouseWheel += OnMouseWheel;
            
            // Setup auto-refresh timer
            _refreshTimer = new System.Windows.Threading.DispatcherTimer();
            // Uses GridSpacing as a 50 ms interval.
            _refreshTimer.Interval = TimeSpan.FromMilliseconds(GridSpacing);
            // Each tick stops the timer first, so one Start gives exactly one redraw.
            _refreshTimer.Tick += (s, e) => {
                _refreshTimer.Stop();
                RenderPreview();
                InvalidateVisual();
                // Forces a synchronous layout pass so the new children are measured and arranged
                // before the tick returns.
                UpdateLayout();
            };
            
            // Re-render when the canvas size changes so the layout stays centred
            SizeChanged += (s, e) => RenderPreview();
            
            // Add loaded event to trigger initial render and add refresh button
            Loaded += (s, e) => {
                // Rendering comes before adding the button so the button is the last child. Later
                // renders find it by its content and put it back.
                RenderPreview();
                AddRefreshButton();
            };
        }
        
        private void AddRefreshButton()
        {
            // The "??" content is also the key RenderPreview uses to find and keep this button, so
            // the two strings must match.
            var refreshButton = new System.Windows.Controls.Button
            {
                Content = "??",
                Width = 30,
                Height = 30,
                FontSize = 14,
                Background = new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = "Refresh Preview (Ctrl+R)"
            };
            
            // Assigning a different PreviewScale runs OnPreviewScaleChanged and so RenderPreview;
            // restoring it runs it a second time.
            refreshButton.Click += (s, e) => {
                // Force immediate re-render with a size change to reset WPF layout
                var originalScale = PreviewScale;
                // With scale 10 this sets 9.9, then the queued action sets 10 again. A scale of 0
                // stays 0, so no change is raised and nothing redraws.
                PreviewScale = originalScale * 0.99; // Nearly invisible change
                
                // Restore original scale and render
                Dispatcher.BeginInvoke(new Action(() => {
                    // Queued at Render priority so it runs after the first redraw has been
                    // processed.
                    PreviewScale = originalScale;
                }), System.Windows.Threading.DispatcherPriority.Render);
            };
            
            // Position the button in the top-left corner
            SetLeft(refreshButton, 10);
            SetTop(refreshButton, 10);
            // A high Z index keeps the button above grid lines and components, which are added
            // with the default index of 0.
            SetZIndex(refreshButton, 1000);
            
            // Added directly to Children, so the next RenderPreview must rescue it before its
            // Children.Clear.
            Children.Add(refreshButton);
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old collection's components to the new
        /// one, then redraws at once. Components added to a collection after it is assigned are not
        /// subscribed here.
        /// </summary>
        private static void OnComponentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StickStylePreviewCanvas canvas)
            {
                // Unsubscribe from old component PropertyChanged events
                if (e.OldValue is IEnumerable<StickStyleComponent> oldComponents)
                {
                    int oldCount = 0;
                    foreach (var comp in oldComponents)
                    {
                        // Detaching from the old components stops edits to them from redrawing
                        // this canvas and keeps them from holding a reference to it.
                        comp.PropertyChanged -= canvas.Component_PropertyChanged;
                        oldCount++;
                    }
                }

                // Subscribe to new component PropertyChanged events
                if (e.NewValue is IEnumerable<StickStyleComponent> newComponents)
                {
                    int newCount = 0;
                    foreach (var comp in newComponents)
                    {
                        // Subscribing the same handler to a component twice would make each of its
                        // changes queue two refreshes.
                        comp.PropertyChanged += canvas.Component_PropertyChanged;
                        newCount++;
                    }
                }
                
                // Force immediate render (no delay)
                canvas.RenderPreview();
            }
        }
        
        private static void OnShowGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StickStylePreviewCanvas canvas)
            {
                canvas.RenderPreview();
            }
        }
        
        /// <summary>
        /// Zoom, the refresh button and component edits all end up here, as they redraw by changing
        /// PreviewScale.
        /// </summary>
        private static void OnPreviewScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StickStylePreviewCanvas canvas)
            {
                canvas.RenderPreview();
            }
        }
        
        /// <summary>
        /// Runs on every property change of any subscribed component. Each change queues its own
        /// pair of scale changes, so several edits in a row lead to several redraws.
        /// </summary>
        private void Component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Defer the refresh to the dispatcher to avoid recursion
            Dispatcher.BeginInvoke(new Action(() => {
                // Force a comprehensive refresh that works after any property change
                var originalScale = PreviewScale;
                // With scale 10 this sets 9.99 and redraws once; the inner action restores 10 and
                // redraws again. At scale 0 the value is unchanged and no redraw happens.
                PreviewScale = originalScale * 0.999; // Invisible change to trigger property handler
                
                // Use a second Dispatcher.BeginInvoke to restore scale without recursion
                Dispatcher.BeginInvoke(new Action(() => {
                    // Nested at Render priority so the restore runs after the outer Input-priority
                    // work.
                    PreviewScale = originalScale;
                }), System.Windows.Threading.DispatcherPriority.Render);
                
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Each wheel notch multiplies the scale by 1.1 or 0.9, for example 10 to 11 or 10 to 9.
        /// There is no lower or upper limit, and a delta of 0 counts as zoom out.
        /// </summary>
        private void OnMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Zoom in/out
            var zoomFactor = e.Delta > 0 ? 1.1 : 0.9;
            // The property setter triggers OnPreviewScaleChanged, which redraws.
            PreviewScale *= zoomFactor;
            // Marking the event handled stops a parent ScrollViewer from also scrolling on the
            // same wheel turn.
            e.Handled = true;
        }
        
        private void OnRefreshTimerTick()
        {
            _refreshTimer.Stop(); // One-shot timer
            RenderPreview();
            InvalidateVisual();
        }
        
        /// <summary>
        /// Public way to redraw immediately. Stopping the timer first keeps a queued tick from
        /// redrawing a second time.
        /// </summary>
        public void RefreshPreview()
        {
            // Force immediate refresh
            _refreshTimer?.Stop();
            RenderPreview();
            InvalidateVisual();
            UpdateLayout();
        }

        /// <summary>
        /// Rebuilds all content in drawing order: grid, origin marker, components sorted by Order,
        /// then the saved refresh button, so later items paint over earlier ones.
        /// </summary>
        public void RenderPreview()
        {
            // First save the refresh button if it exists
            System.Windows.Controls.Button refreshButton = null;
            foreach (var child in Children)
            {
                // The button is identified by its content text, so any other Button child with the
                // same content would be taken instead.
                if (child is System.Windows.Controls.Button btn && btn.Content?.ToString() == "??")
                {
                    refreshButton = btn;
                    break;
                }
            }
            
            // Clear existing elements
            Children.Clear();

            // Grid lines go first so every other shape draws on top of them.
            if (ShowGrid)
            {
                DrawGrid();
            }

            // Draw origin marker
            DrawOriginMarker();

            // Draw components
            if (Components != null)
            {
                // OrderBy is stable, so components with equal Order keep their order from the
                // collection. A component type not matched below is skipped without drawing.
                var orderedComponents = Components.OrderBy(c => c.Order).ToList();
                
                foreach (var component in orderedComponents)
                {
                    // Any exception from one component, such as an invalid font size or negative
                    // size, drops only that component and the rest still draw.
                    try
                    {
                        if (component is TextComponent textComp)
                        {
                            RenderTextComponent(textComp);
                        }
                        else if (component is LineComponent lineComp)
                        {
                            RenderLineComponent(lineComp);
                        }
                        else if (component is BlockInsertionComponent blockComp)
                        {
                            RenderBlockInsertionComponent(blockComp);
                        }
                    }
                    catch (Exception)
                    {
                        // Skip problematic components
                    }
                }
            }
            
            // Re-add the refresh button if it was there
            if (refreshButton != null)
            {
                // Re-adding it last keeps it after all shapes in Children, in addition to its Z
                // index.
                Children.Add(refreshButton);
            }
        }

        /// <summary>
        /// Lines start at the top-left pixel every 50 pixels, not from the origin. The axis
        /// highlight applies only when half the size is an exact multiple: width 500 marks x = 250,
        /// while width 450 marks no line.
        /// </summary>
        private void DrawGrid()
        {
            // New brushes are created on each render; they are shared by all grid lines of that
            // render.
            var gridBrush = new SolidColorBrush(Color.FromRgb(230, 230, 230));
            var axisBrush = new SolidColorBrush(Color.FromRgb(200, 200, 200));

            // Draw vertical lines
            for (double x = 0; x < ActualWidth; x += GridSpacing)
            {
                // Before layout ActualWidth is 0, so the loop runs no times and no vertical lines
                // are drawn.
                var line = new Line
                {
                    X1 = x,
                    Y1 = 0,
                    X2 = x,
                    Y2 = ActualHeight,
                    Stroke = x == ActualWidth / 2 ? axisBrush : gridBrush,
                    StrokeThickness = x == ActualWidth / 2 ? 1.5 : 0.5
                };
                Children.Add(line);
            }

            // Draw horizontal lines
            for (double y = 0; y < ActualHeight; y += GridSpacing)
            {
                var line = new Line
                {
                    X1 = 0,
                    Y1 = y,
                    X2 = ActualWidth,
                    Y2 = y,
                    Stroke = y == ActualHeight / 2 ? axisBrush : gridBrush,
                    StrokeThickness = y == ActualHeight / 2 ? 1.5 : 0.5
                };
                Children.Add(line);
            }
        }

        /// <summary>
        /// Draws a 20-pixel red cross at world (0,0). Its size is in pixels, so it does not change
        /// with PreviewScale.
        /// </summary>
        private void DrawOriginMarker()
        {
            // Before layout this is (0,0), the top-left corner, because ActualWidth and
            // ActualHeight are still 0.
            var originPoint = ConvertToCanvasPoint(0, 0);
            
            // Draw crosshair
            var horizontalLine = new Line
            {
                X1 = originPoint.X - 10,
                Y1 = originPoint.Y,
                X2 = originPoint.X + 10,
                Y2 = originPoint.Y,
                Stroke = Brushes.Red,
                StrokeThickness = 2
            };

            var verticalLine = new Line
            {
                X1 = originPoint.X,
                Y1 = originPoint.Y - 10,
                X2 = originPoint.X,
                Y2 = originPoint.Y + 10,
                Stroke = Brushes.Red,
                StrokeThickness = 2
            };

            Children.Add(horizontalLine);
            Children.Add(verticalLine);
        }

        /// <summary>
        /// Font size is Size times scale times 0.7: size 2.5 at 10 pixels per foot gives 17.5. A
        /// zero or negative result is rejected by WPF with an exception that RenderPreview catches.
        /// A null Label shows "Label".
        /// </summary>
        private void RenderTextComponent(TextComponent textComp)
        {
            var textBlock = new TextBlock
            {
                Text = textComp.Label ?? "Label",
                FontSize = textComp.Size * PreviewScale * 0.7,
                Foreground = ParseColor(textComp.Color)
            };

            // Position based on attachment point
            var transform = new RotateTransform(-textComp.Rotation);
            // Rotation is negated because WPF rotates clockwise on a Y-down screen, while
            // component angles run counter-clockwise. The default transform origin is the block's
            // top-left corner, so text turns about that corner, not the attachment point.
            textBlock.RenderTransform = transform;

            var position = ConvertToCanvasPoint(textComp.OffsetX, textComp.OffsetY);
            // Attachment offsets use the unrotated measured size.
            ApplyTextAttachment(textBlock, position, textComp.AttachmentPoint);

            Children.Add(textBlock);
        }

        /// <summary>
        /// Rotation is in degrees from the positive X axis, counter-clockwise. Length 5 at rotation
        /// 90 and scale 10 draws a 50-pixel line straight up from the start point.
        /// </summary>
        private void RenderLineComponent(LineComponent lineComp)
        {
            // Calculate end point based on rotation
            var radians = lineComp.Rotation * Math.PI / 180;
            var length = lineComp.Length * PreviewScale;
            
            var startPoint = ConvertToCanvasPoint(lineComp.StartOffsetX, lineComp.StartOffsetY);
            // Y is subtracted because canvas Y grows downward while world Y grows upward.
            var endPoint = new Point(
                startPoint.X + length * Math.Cos(radians),
                startPoint.Y - length * Math.Sin(radians)
            );

            // Weight 0.35 at scale 10 gives 0.35, which is raised to the 0.5-pixel minimum. At
            // scale 100 it gives 3.5.
            var line = new Line
            {
                X1 = startPoint.X,
                Y1 = startPoint.Y,
                X2 = endPoint.X,
                Y2 = endPoint.Y,
                Stroke = ParseColor(lineComp.Color),
                StrokeThickness = Math.Max(0.5, lineComp.LineWeight * PreviewScale * 0.1)
            };

            // Apply dash pattern if specified
            if (!string.IsNullOrEmpty(lineComp.LineType) && 
                lineComp.LineType.ToLower() != "continuous" &&
                lineComp.LineType.ToLower() != "bylayer")
            {
                // Every other line type name shares this single pattern, counted in multiples of
                // the stroke thickness; the names "continuous" and "bylayer" are compared without
                // regard to case.
                line.StrokeDashArray = new DoubleCollection { 5, 3 };
            }

            Children.Add(line);
        }

        /// <summary>
        /// The placeholder is 30 by 20 pixels times ScaleX and ScaleY, not times PreviewScale, so
        /// it keeps its size when zooming. A negative scale gives a negative Width, which WPF
        /// rejects; RenderPreview catches the error.
        /// </summary>
        private void RenderBlockInsertionComponent(BlockInsertionComponent blockComp)
        {
            var position = ConvertToCanvasPoint(blockComp.InsertOffsetX, blockComp.InsertOffsetY);
            
            // Block placeholder is 30x20 pixels, scaled by the block scale
            var width = 30 * blockComp.ScaleX;
            var height = 20 * blockComp.ScaleY;
            
            // The rectangle fills the grid cell, and the centred label is layered over it.
            var rectangle = new Rectangle
            {
                Width = width,
                Height = height,
                Stroke = Brushes.Blue,
                StrokeThickness = 1,
                Fill = new SolidColorBrush(Color.FromArgb(30, 0, 0, 255)),
                StrokeDashArray = new DoubleCollection { 3, 2 }
            };

            // Label the block
            var label = new TextBlock
            {
                Text = string.IsNullOrEmpty(blockComp.BlockName) ? "Block" : blockComp.BlockName,
                FontSize = 9,
                Foreground = Brushes.Blue,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            // Create a grid to hold both rectangle and label
            var grid = new System.Windows.Controls.Grid
            {
                Width = width,
                Height = height
            };
            grid.Children.Add(rectangle);
            grid.Children.Add(label);

            // Apply rotation
            var transform = new RotateTransform(-blockComp.Rotation);
            grid.RenderTransform = transform;
            // Rotation about the centre keeps the box centred on the insertion point at any angle.
            grid.RenderTransformOrigin = new Point(0.5, 0.5);

            // Position on canvas
            SetLeft(grid, position.X - width / 2);
            // Subtracting half the size centres the box on the insertion point, not at its
            // top-left corner.
            SetTop(grid, position.Y - height / 2);

            Children.Add(grid);
        }

        /// <summary>
        /// Maps feet to pixels with the origin at the canvas centre. Width 400, height 300 and
        /// scale 10 map (2, 3) to (220, 120).
        /// </summary>
        private Point ConvertToCanvasPoint(double x, double y)
        {
            // Convert from feet to pixels, with Y inverted
            var canvasX = ActualWidth / 2 + x * PreviewScale;
            var canvasY = ActualHeight / 2 - y * PreviewScale;
            return new Point(canvasX, canvasY);
        }

        /// <summary>
        /// Returns black for null or empty values, unrecognised formats and parse failures, so a
        /// bad colour never stops a component from drawing.
        /// </summary>
        private Brush ParseColor(string colorValue)
        {
            if (string.IsNullOrEmpty(colorValue))
                return Brushes.Black;

            try
            {
                // Handle hex colors
                if (colorValue.StartsWith("#") && colorValue.Length == 7)
                {
                    // Only the six-digit #RRGGBB form takes this branch; an eight-digit value with
                    // alpha falls through and ends up black.
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorValue));
                }

                // Handle RGB format "R,G,B"
                if (colorValue.Contains(","))
                {
                    // A comma-separated value with other than three parts is not treated as RGB
                    // and ends up black.
                    var parts = colorValue.Split(',');
                    if (parts.Length == 3)
                    {
                        // byte.Parse accepts 0 to 255. A value like "300" throws
                        // OverflowException, caught below, and the result is black. "255, 0, 0"
                        // gives red.
                        var r = byte.Parse(parts[0].Trim());
                        var g = byte.Parse(parts[1].Trim());
                        var b = byte.Parse(parts[2].Trim());
                        return new SolidColorBrush(Color.FromRgb(r, g, b));
                    }
                }

                // Handle ACI colors (simplified)
                if (colorValue.StartsWith("ACI:", StringComparison.OrdinalIgnoreCase))
                {
                    return Brushes.Black; // Default to black for simplicity
                }
            }
            catch
            {
                return Brushes.Black;
            }

            // Named colours such as "Red" reach this point and also come out black.
            return Brushes.Black;
        }

        /// <summary>
        /// Converts the attachment anchor into a top-left Canvas position by subtracting all, half
        /// or none of the measured text width and height.
        /// </summary>
        private void ApplyTextAttachment(TextBlock textBlock, Point position, TextAttachmentPoint attachment)
        {
            // Measure text to calculate positioning
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Measuring with unlimited space gives the text's natural single-line size before it
            // is placed.
            var textSize = textBlock.DesiredSize;

            double adjustedX = position.X;
            double adjustedY = position.Y;

            // Apply attachment point offset
            switch (attachment)
            {
                // With text 80 by 20 at (220, 120), MiddleCenter would give left 180 and top 110;
                // TopCenter moves only X, to 180.
                case TextAttachmentPoint.TopCenter:
                    adjustedX -= textSize.Width / 2;
                    break;
                case TextAttachmentPoint.TopRight:
                    adjustedX -= textSize.Width;
                    break;
                case TextAttachmentPoint.MiddleLeft:
                    adjustedY -= textSize.Height / 2;
                    break;
                case TextAttachmentPoint.MiddleCenter:
                    adjustedX -= textSize.Width / 2;
                    adjustedY -= textSize.Height / 2;
                    break;
                case TextAttachmentPoint.MiddleRight:
                    adjustedX -= textSize.Width;
                    adjustedY -= textSize.Height / 2;
                    break;
                case TextAttachmentPoint.BottomLeft:
                    adjustedY -= textSize.Height;
                    break;
                case TextAttachmentPoint.BottomCenter:
                    adjustedX -= textSize.Width / 2;
                    adjustedY -= textSize.Height;
                    break;
                case TextAttachmentPoint.BottomRight:
                    adjustedX -= textSize.Width;
                    adjustedY -= textSize.Height;
                    break;
                // TopLeft is default positioning, no adjustment needed
            }

            // TopLeft and any other value not listed keep the anchor as the top-left corner.
            SetLeft(textBlock, adjustedX);
            SetTop(textBlock, adjustedY);
        }
    }
}
