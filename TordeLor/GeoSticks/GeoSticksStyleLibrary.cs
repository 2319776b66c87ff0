/*
 * Reads and edits a GeoSticks style library held in an XML file. The file's root holds LibraryInfo
 * and a Styles list of StickStyle elements, and each style has Header, Body and Footer sections
 * whose Components child holds Component elements of type Text, Line or BlockInsertion. The file
 * on disk is the only shared state: each public method except CreateNewLibrary loads the whole
 * document, finds its target and reads or changes it in memory, and the methods that change it
 * then save it back, so nothing is cached between calls. Component methods reach their section
 * through FindStyleElement and the section's Components child. LoadComponents reads back the
 * element names that the Add, Update and SaveAll writers produce, and the other methods expect the
 * Styles structure that CreateNewLibrary writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using TordeLor;

namespace TordeLor.GeoSticks
{
    /// <summary>
    /// Manages GeoSticks style library - XML-based style definitions
    /// </summary>
    public static class GeoSticksStyleLibrary
    {
        /// <summary>
        /// Creates a new empty GeoSticks style library file
        /// </summary>
        public static void CreateNewLibrary(string filePath)
        {
            // Builds the whole document in memory before writing it. The Created comment uses
            // local time and Author takes the current OS user name. Styles starts with one style
            // named Default, so the component methods have a target as soon as the file exists.
            var library = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XComment("GeoSticks Style Library"),
                new XComment($"Created: {DateTime.Now:yyyy-MM-dd HH:mm:ss}"),
                new XElement("GeoSticksStyleLibrary",
                    new XAttribute("Version", "1.0"),
                    new XElement("LibraryInfo",
                        new XElement("Name", "GeoSticks Style Library"),
                        new XElement("Description", "Style library for GeoSticks geotechnical data visualization"),
                        new XElement("CreatedDate", DateTime.Now.ToString("yyyy-MM-dd")),
                        new XElement("Author", Environment.UserName)
                    ),
                    new XElement("Styles",
                        new XComment("Stick Style Definitions"),
                        CreateDefaultStickStyle()
                    )
                )
            );

            // XDocument.Save overwrites any file already at filePath, so calling this on an
            // existing library replaces all of its styles.
            library.Save(filePath);
        }

        /// <summary>
        /// Creates a default stick style with Header, Body, and Footer sections
        /// </summary>
        private static XElement CreateDefaultStickStyle()
        {
            // Each call makes a fresh GUID for ID. Header, Body and Footer each get a Components
            // child that holds only a placeholder comment. The component methods look up exactly
            // these section and Components names and throw when either is missing, so the template
            // must keep this shape.
            return new XElement("StickStyle",
                new XAttribute("Name", "Default"),
                new XAttribute("ID", Guid.NewGuid().ToString()),
                new XElement("Description", "Default stick style"),

                new XElement("Header",
                    new XComment("Header component - displayed at top of stick"),
                    new XElement("Components",
                        new XComment("Sub-components will be defined here")
                    )
                ),

                new XElement("Body",
                    new XComment("Body component - main stick visualization"),
                    new XElement("Components",
                        new XComment("Sub-components will be defined here")
                    )
                ),

                new XElement("Footer",
                    new XComment("Footer component - displayed at bottom of stick"),
                    new XElement("Components",
                        new XComment("Sub-components will be defined here")
                    )
                )
            );
        }

        /// <summary>
        /// Adds a text component to a section (Header, Body, or Footer)
        /// </summary>
        public static void AddTextComponent(string filePath, string styleName, string section, TextComponent component)
        {
            // Each call works on a fresh copy read from disk and writes the whole document back at
            // the end, so two callers that load before either saves do not see each other's
            // changes, and the later save wins.
            var doc = XDocument.Load(filePath);
            // FindStyleElement throws InvalidOperationException when Styles or the named style is
            // missing, so it never returns null here. The null check below therefore only catches
            // a missing section or Components element.
            var style = FindStyleElement(doc, styleName);
            // section is used directly as the element name and must match Header, Body or Footer
            // exactly, including case; any other value finds nothing and leads to the exception
            // below.
            var sectionElement = style?.Element(section);
            var componentsElement = sectionElement?.Element("Components");

            if (componentsElement == null)
                throw new InvalidOperationException($"Components element not found in {section}");

            // LINQ to XML formats numeric content and attributes with XmlConvert, which is
            // culture-independent, so a Size of 2.5 is always written as "2.5", never "2,5". Enums
            // are stored by name through ToString. A null string property becomes an empty
            // element, which LoadComponents reads back as an empty string rather than its default.
            var textElement = new XElement("Component",
                new XAttribute("Type", "Text"),
                new XAttribute("ID", component.ID),
                new XAttribute("Order", component.Order),
                new XElement("Name", component.Name),
                new XElement("Label", component.Label),
                new XElement("Color", component.Color),
                new XElement("TextStyle", component.TextStyle),
                new XElement("Size", component.Size),
                new XElement("OffsetX", component.OffsetX),
                new XElement("OffsetY", component.OffsetY),
                new XElement("Rotation", component.Rotation),
                new XElement("AttachmentPoint", component.AttachmentPoint.ToString()),
                new XElement("Justification", component.Justification.ToString())
            );

            // The new element is appended after the existing ones whatever its Order is; ordering
            // only happens when LoadComponents sorts on reading.
            componentsElement.Add(textElement);
            doc.Save(filePath);
        }

        /// <summary>
        /// Adds a line component to a section
        /// </summary>
        public static void AddLineComponent(string filePath, string styleName, string section, LineComponent component)
        {
            var doc = XDocument.Load(filePath);
            var style = FindStyleElement(doc, styleName);
            var sectionElement = style?.Element(section);
            var componentsElement = sectionElement?.Element("Components");

            if (componentsElement == null)
                throw new InvalidOperationException($"Components element not found in {section}");

            // A line is stored as a start offset, a length and a rotation rather than as two end
            // points.
            var lineElement = new XElement("Component",
                new XAttribute("Type", "Line"),
                new XAttribute("ID", component.ID),
                new XAttribute("Order", component.Order),
                new XElement("Name", component.Name),
                new XElement("Color", component.Color),
                new XElement("LineWeight", component.LineWeight),
                new XElement("LineType", component.LineType),
                new XElement("StartOffsetX", component.StartOffsetX),
                new XElement("StartOffsetY", component.StartOffsetY),
                new XElement("Length", component.Length),
                new XElement("Rotation", component.Rotation)
            );

            componentsElement.Add(lineElement);
            doc.Save(filePath);
        }

        /// <summary>
        /// Adds a block insertion component to a section
        /// </summary>
        public static void AddBlockInsertionComponent(string filePath, string styleName, string section, BlockInsertionComponent component)
        {
            var doc = XDocument.Load(filePath);
            var style = FindStyleElement(doc, styleName);
            var sectionElement = style?.Element(section);
            var componentsElement = sectionElement?.Element("Components");

            if (componentsElement == null)
                throw new InvalidOperationException($"Components element not found in {section}");

            // BlockName is stored exactly as given; LoadComponents falls back to an empty string
            // only when the element is absent.
            var blockElement = new XElement("Component",
                new XAttribute("Type", "BlockInsertion"),
                new XAttribute("ID", component.ID),
                new XAttribute("Order", component.Order),
                new XElement("Name", component.Name),
                new XElement("BlockName", component.BlockName),
                new XElement("InsertOffsetX", component.InsertOffsetX),
                new XElement("InsertOffsetY", component.InsertOffsetY),
                new XElement("ScaleX", component.ScaleX),
                new XElement("ScaleY", component.ScaleY),
                new XElement("Rotation", component.Rotation)
            );

            componentsElement.Add(blockElement);
            doc.Save(filePath);
        }

        /// <summary>
        /// Loads all components from a section
        /// </summary>
        public static List<StickStyleComponent> LoadComponents(string filePath, string styleName, string section)
        {
            // A section without a Components element yields an empty list, not null. A missing
            // style still throws from FindStyleElement.
            var components = new List<StickStyleComponent>();
            var doc = XDocument.Load(filePath);
            var style = FindStyleElement(doc, styleName);
            var sectionElement = style?.Element(section);
            var componentsElement = sectionElement?.Element("Components");

            if (componentsElement == null)
                return components;

            // Parsing with the invariant culture matches how XmlConvert wrote the numbers, so the
            // file reads the same on machines whose culture uses a comma as the decimal separator.
            var inv = CultureInfo.InvariantCulture;

            foreach (var compElement in componentsElement.Elements("Component"))
            {
                string type = compElement.Attribute("Type")?.Value;
                string id = compElement.Attribute("ID")?.Value;
                // A missing Order attribute counts as 0. A present but non-integer value makes
                // int.Parse throw FormatException, and the whole load fails.
                int order = int.Parse(compElement.Attribute("Order")?.Value ?? "0", inv);

                // Type is compared case-sensitively. An element with a missing or unrecognised
                // Type is skipped without error and does not appear in the result.
                if (type == "Text")
                {
                    // Each absent element falls back to a default: no Size reads as 2.5 and no
                    // Color as #000000. An element that is present but not a number still throws
                    // from double.Parse. Enum.TryParse returns false for a missing or unknown
                    // name, which gives MiddleCenter and Left.
                    var textComp = new TextComponent
                    {
                        ID = id,
                        Order = order,
                        Name = compElement.Element("Name")?.Value ?? "Text",
                        Label = compElement.Element("Label")?.Value ?? "Label",
                        Color = compElement.Element("Color")?.Value ?? "#000000",
                        TextStyle = compElement.Element("TextStyle")?.Value ?? "Standard",
                        Size = double.Parse(compElement.Element("Size")?.Value ?? "2.5", inv),
                        OffsetX = double.Parse(compElement.Element("OffsetX")?.Value ?? "0", inv),
                        OffsetY = double.Parse(compElement.Element("OffsetY")?.Value ?? "0", inv),
                        Rotation = double.Parse(compElement.Element("Rotation")?.Value ?? "0", inv),
                        AttachmentPoint = Enum.TryParse<TextAttachmentPoint>(
                            compElement.Element("AttachmentPoint")?.Value, out var ap) ? ap : TextAttachmentPoint.MiddleCenter,
                        Justification = Enum.TryParse<TextJustification>(
                            compElement.Element("Justification")?.Value, out var j) ? j : TextJustification.Left
                    };
                    // Each built component is added in file order; sorting happens only once, at
                    // the end.
                    components.Add(textComp);
                }
                else if (type == "Line")
                {
                    // Line defaults are Length 10, LineWeight 0.25 and LineType Continuous, so a
                    // bare Line element still loads as a visible 10-unit line.
                    var lineComp = new LineComponent
                    {
                        ID = id,
                        Order = order,
                        Name = compElement.Element("Name")?.Value ?? "Line",
                        Color = compElement.Element("Color")?.Value ?? "#000000",
                        LineWeight = double.Parse(compElement.Element("LineWeight")?.Value ?? "0.25", inv),
                        LineType = compElement.Element("LineType")?.Value ?? "Continuous",
                        StartOffsetX = double.Parse(compElement.Element("StartOffsetX")?.Value ?? "0", inv),
                        StartOffsetY = double.Parse(compElement.Element("StartOffsetY")?.Value ?? "0", inv),
                        Length = double.Parse(compElement.Element("Length")?.Value ?? "10", inv),
                        Rotation = double.Parse(compElement.Element("Rotation")?.Value ?? "0", inv)
                    };
                    components.Add(lineComp);
                }
                else if (type == "BlockInsertion")
                {
                    // Scales default to 1, so a block component without scale elements is inserted
                    // at unit size.
                    var blockComp = new BlockInsertionComponent
                    {
                        ID = id,
                        Order = order,
                        Name = compElement.Element("Name")?.Value ?? "BlockInsertion",
                        BlockName = compElement.Element("BlockName")?.Value ?? "",
                        InsertOffsetX = double.Parse(compElement.Element("InsertOffsetX")?.Value ?? "0", inv),
                        InsertOffsetY = double.Parse(compElement.Element("InsertOffsetY")?.Value ?? "0", inv),
                        ScaleX = double.Parse(compElement.Element("ScaleX")?.Value ?? "1", inv),
                        ScaleY = double.Parse(compElement.Element("ScaleY")?.Value ?? "1", inv),
                        Rotation = double.Parse(compElement.Element("Rotation")?.Value ?? "0", inv)
                    };
                    components.Add(blockComp);
                }
            }

            // OrderBy is a stable sort, so components with equal Order keep their file order. For
            // example, file Orders 2(a), 0, 2(b) come back as 0, 2(a), 2(b).
            return components.OrderBy(c => c.Order).ToList();
        }

        /// <summary>
        /// Updates an existing component
        /// </summary>
        public static void UpdateComponent(string filePath, string styleName, string section, StickStyleComponent component)
        {
            var doc = XDocument.Load(filePath);
            var style = FindStyleElement(doc, styleName);
            var sectionElement = style?.Element(section);
            var componentsElement = sectionElement?.Element("Components");

            if (componentsElement == null)
                throw new InvalidOperationException($"Components element not found in {section}");

            // Find existing component
            var existingComp = componentsElement.Elements("Component")
                .FirstOrDefault(e => e.Attribute("ID")?.Value == component.ID);

            // Only the first element whose ID matches is removed. When none matches, the component
            // is simply added below, so this method also works as an insert.
            if (existingComp != null)
            {
                // Removing and re-appending moves the element to the end of Components. This is
                // harmless for reading, because LoadComponents orders by the Order attribute
                // rather than by file position.
                existingComp.Remove();
            }

            // Add updated component
            if (component is TextComponent textComp)
            {
                // This layout repeats the one in AddTextComponent and SaveAllComponents. A field
                // added to one writer must also be added to the others and to LoadComponents, or
                // it is lost on the next round trip.
                var textElement = new XElement("Component",
                    new XAttribute("Type", "Text"),
                    new XAttribute("ID", textComp.ID),
                    new XAttribute("Order", textComp.Order),
                    new XElement("Name", textComp.Name),
                    new XElement("Label", textComp.Label),
                    new XElement("Color", textComp.Color),
                    new XElement("TextStyle", textComp.TextStyle),
                    new XElement("Size", textComp.Size),
                    new XElement("OffsetX", textComp.OffsetX),
                    new XElement("OffsetY", textComp.OffsetY),
                    new XElement("Rotation", textComp.Rotation),
                    new XElement("AttachmentPoint", textComp.AttachmentPoint.ToString()),
                    new XElement("Justification", textComp.Justification.ToString())
                );
                componentsElement.Add(textElement);
            }
            else if (component is LineComponent lineComp)
            {
                var lineElement = new XElement("Component",
                    new XAttribute("Type", "Line"),
                    new XAttribute("ID", lineComp.ID),
                    new XAttribute("Order", lineComp.Order),
                    new XElement("Name", lineComp.Name),
                    new XElement("Color", lineComp.Color),
                    new XElement("LineWeight", lineComp.LineWeight),
                    new XElement("LineType", lineComp.LineType),
                    new XElement("StartOffsetX", lineComp.StartOffsetX),
                    new XElement("StartOffsetY", lineComp.StartOffsetY),
                    new XElement("Length", lineComp.Length),
                    new XElement("Rotation", lineComp.Rotation)
                );
                componentsElement.Add(lineElement);
            }
            else if (component is BlockInsertionComponent blockComp)
            {
                var blockElement = new XElement("Component",
                    new XAttribute("Type", "BlockInsertion"),
                    new XAttribute("ID", blockComp.ID),
                    new XAttribute("Order", blockComp.Order),
                    new XElement("Name", blockComp.Name),
                    new XElement("BlockName", blockComp.BlockName),
                    new XElement("InsertOffsetX", blockComp.InsertOffsetX),
                    new XElement("InsertOffsetY", blockComp.InsertOffsetY),
                    new XElement("ScaleX", blockComp.ScaleX),
                    new XElement("ScaleY", blockComp.ScaleY),
                    new XElement("Rotation", blockComp.Rotation)
                );
                componentsElement.Add(blockElement);
            }

            // The removal and the addition reach the file together in this single save.
            doc.Save(filePath);
        }

        /// <summary>
        /// Deletes a component by ID
        /// </summary>
        public static void DeleteComponent(string filePath, string styleName, string section, string componentId)
        {
            var doc = XDocument.Load(filePath);
            var style = FindStyleElement(doc, styleName);
            var sectionElement = style?.Element(section);
            var componentsElement = sectionElement?.Element("Components");

            if (componentsElement == null)
                throw new InvalidOperationException($"Components element not found in {section}");

            // The ID is matched only inside this section of this style. The same ID in another
            // section, or in a copy made by DuplicateStickStyle, is left alone.
            var comp = componentsElement.Elements("Component")
                .FirstOrDefault(e => e.Attribute("ID")?.Value == componentId);

            // When no component has the ID, the method returns without saving and without error,
            // unlike UpdateComponentName, which throws.
            if (comp != null)
            {
                comp.Remove();
                doc.Save(filePath);
            }
        }

        /// <summary>
        /// Saves all components for a section (replaces all existing components)
        /// </summary>
        public static void SaveAllComponents(string filePath, string styleName, string section, List<StickStyleComponent> components)
        {
            // The section is replaced wholesale. RemoveAll clears every child node and attribute
            // of Components, including the placeholder comment, and the list is then written out
            // in Order sequence, so file order matches load order afterwards.
            var doc = XDocument.Load(filePath);
            var style = FindStyleElement(doc, styleName);
            var sectionElement = style?.Element(section);
            var componentsElement = sectionElement?.Element("Components");

            if (componentsElement == null)
                throw new InvalidOperationException($"Components element not found in {section}");

            // Clear existing components
            componentsElement.RemoveAll();

            // Add all components in order
            foreach (var component in components.OrderBy(c => c.Order))
            {
                // Only the three known component types are written; any other item in the list
                // produces no element.
                if (component is TextComponent textComp)
                {
                    var textElement = new XElement("Component",
                        new XAttribute("Type", "Text"),
                        new XAttribute("ID", textComp.ID),
                        new XAttribute("Order", textComp.Order),
                        new XElement("Name", textComp.Name),
                        new XElement("Label", textComp.Label),
                        new XElement("Color", textComp.Color),
                        new XElement("TextStyle", textComp.TextStyle),
                        new XElement("Size", textComp.Size),
                        new XElement("OffsetX", textComp.OffsetX),
                        new XElement("OffsetY", textComp.OffsetY),
                        new XElement("Rotation", textComp.Rotation),
                        new XElement("AttachmentPoint", textComp.AttachmentPoint.ToString()),
                        new XElement("Justification", textComp.Justification.ToString())
                    );
                    componentsElement.Add(textElement);
                }
                else if (component is LineComponent lineComp)
                {
                    var lineElement = new XElement("Component",
                        new XAttribute("Type", "Line"),
                        new XAttribute("ID", lineComp.ID),
                        new XAttribute("Order", lineComp.Order),
                        new XElement("Name", lineComp.Name),
                        new XElement("Color", lineComp.Color),
                        new XElement("LineWeight", lineComp.LineWeight),
                        new XElement("LineType", lineComp.LineType),
                        new XElement("StartOffsetX", lineComp.StartOffsetX),
                        new XElement("StartOffsetY", lineComp.StartOffsetY),
                        new XElement("Length", lineComp.Length),
                        new XElement("Rotation", lineComp.Rotation)
                    );
                    componentsElement.Add(lineElement);
                }
                else if (component is BlockInsertionComponent blockComp)
                {
                    var blockElement = new XElement("Component",
                        new XAttribute("Type", "BlockInsertion"),
                        new XAttribute("ID", blockComp.ID),
                        new XAttribute("Order", blockComp.Order),
                        new XElement("Name", blockComp.Name),
                        new XElement("BlockName", blockComp.BlockName),
                        new XElement("InsertOffsetX", blockComp.InsertOffsetX),
                        new XElement("InsertOffsetY", blockComp.InsertOffsetY),
                        new XElement("ScaleX", blockComp.ScaleX),
                        new XElement("ScaleY", blockComp.ScaleY),
                        new XElement("Rotation", blockComp.Rotation)
                    );
                    componentsElement.Add(blockElement);
                }
            }

            // Nothing reaches the disk before this line. An exception while building elements,
            // such as a component whose ID is null making the XAttribute constructor throw, leaves
            // the file as it was.
            doc.Save(filePath);
        }

        /// <summary>
        /// Finds a style element by name
        /// </summary>
        private static XElement FindStyleElement(XDocument doc, string styleName)
        {
            // A document without a Styles element under its root fails here, before any name
            // lookup.
            var stylesElement = doc.Root?.Element("Styles");
            if (stylesElement == null)
                throw new InvalidOperationException("Styles element not found");

            // Names use ordinal, case-sensitive equality, and the first StickStyle with a matching
            // Name wins.
            var styleElement = stylesElement.Elements("StickStyle")
                .FirstOrDefault(s => s.Attribute("Name")?.Value == styleName);

            if (styleElement == null)
                throw new InvalidOperationException($"Style '{styleName}' not found");

            return styleElement;
        }

        /// <summary>
        /// Validates a library file and returns its information
        /// </summary>
        public static StyleLibraryInfo ValidateLibrary(string filePath)
        {
            // XDocument.Load throws for a missing or malformed file before any check here, so
            // callers can see XML or IO exceptions as well as the InvalidOperationException below.
            var doc = XDocument.Load(filePath);
            var root = doc.Root;

            // The string converts to an XName with no namespace, so a root element in any
            // namespace fails this check even when its local name matches.
            if (root == null || root.Name != "GeoSticksStyleLibrary")
                throw new InvalidOperationException("Invalid style library file format");

            var info = new StyleLibraryInfo();

            // Get version
            var version = root.Attribute("Version")?.Value;
            // A missing Version attribute is reported as "Unknown" rather than rejected.
            info.Version = version ?? "Unknown";

            // Get library info
            var libraryInfo = root.Element("LibraryInfo");
            // When LibraryInfo is absent, Name, Description, CreatedDate and Author keep whatever
            // StyleLibraryInfo initialises them to. When it is present, missing children become
            // "Unnamed Library" or empty strings.
            if (libraryInfo != null)
            {
                info.Name = libraryInfo.Element("Name")?.Value ?? "Unnamed Library";
                info.Description = libraryInfo.Element("Description")?.Value ?? "";
                info.CreatedDate = libraryInfo.Element("CreatedDate")?.Value ?? "";
                info.Author = libraryInfo.Element("Author")?.Value ?? "";
            }

            // Count styles
            var stylesElement = root.Element("Styles");
            // A file without Styles is still returned as valid; StyleCount and StyleNames then
            // keep their initial values.
            if (stylesElement != null)
            {
                var styles = stylesElement.Elements("StickStyle");
                info.StyleCount = styles.Count();
                // The query is enumerated twice over the same unchanged document, so the count and
                // the list have the same length. A style without a Name attribute appears as
                // "Unnamed".
                info.StyleNames = styles.Select(s => s.Attribute("Name")?.Value ?? "Unnamed").ToList();
            }

            return info;
        }

        /// <summary>
        /// Adds a new stick style to the library
        /// </summary>
        public static void AddStickStyle(string filePath, string styleName)
        {
            var doc = XDocument.Load(filePath);
            var stylesElement = doc.Root?.Element("Styles");

            if (stylesElement == null)
                throw new InvalidOperationException("Invalid library structure - Styles element not found");

            // The style comes from the same template as a new library, so its Header, Body and
            // Footer start with empty Components.
            var newStyle = CreateDefaultStickStyle();
            // Unlike RenameStickStyle, this method does not compare styleName with existing names.
            // If a name repeats, FindStyleElement keeps resolving it to the earlier style.
            newStyle.SetAttributeValue("Name", styleName);
            newStyle.SetAttributeValue("ID", Guid.NewGuid().ToString());
            // For styleName "Borehole" the description becomes "Borehole stick style".
            newStyle.Element("Description")?.SetValue($"{styleName} stick style");

            stylesElement.Add(newStyle);
            doc.Save(filePath);
        }

        /// <summary>
        /// Duplicates an existing stick style
        /// </summary>
        public static void DuplicateStickStyle(string filePath, string sourceStyleName, string newStyleName)
        {
            var doc = XDocument.Load(filePath);
            var stylesElement = doc.Root?.Element("Styles");

            if (stylesElement == null)
                throw new InvalidOperationException("Invalid library structure - Styles element not found");

            var sourceStyle = stylesElement.Elements("StickStyle")
                .FirstOrDefault(s => s.Attribute("Name")?.Value == sourceStyleName);

            if (sourceStyle == null)
                throw new InvalidOperationException($"Source style '{sourceStyleName}' not found");

            // Clone the source style
            var newStyle = new XElement(sourceStyle);
            // new XElement(sourceStyle) makes a deep copy, so all sections and components come
            // along. Component IDs and the Description are copied unchanged; component lookups are
            // scoped to one style, so repeated IDs across the two styles do not collide.
            newStyle.SetAttributeValue("Name", newStyleName);
            newStyle.SetAttributeValue("ID", Guid.NewGuid().ToString());

            // The copy is appended at the end of Styles, after every existing style.
            stylesElement.Add(newStyle);
            doc.Save(filePath);
        }

        /// <summary>
        /// Deletes a stick style from the library
        /// </summary>
        public static void DeleteStickStyle(string filePath, string styleName)
        {
            var doc = XDocument.Load(filePath);
            var stylesElement = doc.Root?.Element("Styles");

            if (stylesElement == null)
                throw new InvalidOperationException("Invalid library structure - Styles element not found");

            var styleToDelete = stylesElement.Elements("StickStyle")
                .FirstOrDefault(s => s.Attribute("Name")?.Value == styleName);

            // The not-found check runs first, so an unknown name is reported as such even in a
            // one-style library.
            if (styleToDelete == null)
                throw new InvalidOperationException($"Style '{styleName}' not found");

            // Check if this is the only style
            var styleCount = stylesElement.Elements("StickStyle").Count();
            // With exactly one style present, deleting it throws, so the library always keeps at
            // least one StickStyle for the other methods to target.
            if (styleCount <= 1)
                throw new InvalidOperationException("Cannot delete the last style in the library");

            styleToDelete.Remove();
            doc.Save(filePath);
        }

        /// <summary>
        /// Renames a stick style
        /// </summary>
        public static void RenameStickStyle(string filePath, string oldName, string newName)
        {
            var doc = XDocument.Load(filePath);
            var stylesElement = doc.Root?.Element("Styles");

            if (stylesElement == null)
                throw new InvalidOperationException("Invalid library structure - Styles element not found");

            // Check if new name already exists
            var existingStyle = stylesElement.Elements("StickStyle")
                .FirstOrDefault(s => s.Attribute("Name")?.Value == newName);
            // This check runs before the old name is looked up. Renaming "Default" to "Default"
            // therefore throws "already exists", because the query finds the Default style itself.
            if (existingStyle != null)
                throw new InvalidOperationException($"Style '{newName}' already exists");

            var styleToRename = stylesElement.Elements("StickStyle")
                .FirstOrDefault(s => s.Attribute("Name")?.Value == oldName);

            if (styleToRename == null)
                throw new InvalidOperationException($"Style '{oldName}' not found");

            // Only the Name attribute changes. ID and Description stay as they were, so a
            // description built from the old name, as AddStickStyle makes, still shows that name.
            styleToRename.SetAttributeValue("Name", newName);
            doc.Save(filePath);
        }

        /// <summary>
        /// Updates the name of a component
        /// </summary>
        public static void UpdateComponentName(string filePath, string styleName, string section, string componentId, string newName)
        {
            var doc = XDocument.Load(filePath);
            var style = FindStyleElement(doc, styleName);
            var sectionElement = style?.Element(section);
            var componentsElement = sectionElement?.Element("Components");

            if (componentsElement == null)
                throw new InvalidOperationException($"Components element not found in {section}");

            var comp = componentsElement.Elements("Component")
                .FirstOrDefault(c => c.Attribute("ID")?.Value == componentId);

            // Unlike DeleteComponent, a missing ID is an error here.
            if (comp == null)
                throw new InvalidOperationException($"Component with ID '{componentId}' not found");

            var nameElement = comp.Element("Name");
            // A component that has no Name element gets one appended as its last child;
            // LoadComponents finds children by name, so their position does not matter.
            if (nameElement != null)
            {
                nameElement.Value = newName;
            }
            else
            {
                comp.Add(new XElement("Name", newName));
            }

            // Saved only after the name is set, so a failed lookup leaves the file untouched.
            doc.Save(filePath);
        }
    }
}
