/*
 * Turns a central title and a list of child titles into a one-level map file in one of several
 * formats, or into a JSON string, and can launch an external program on the result. Each Create
 * method strips the text with ConvertToValidXml, derives a file name with escapetitle under
 * MindMapCreationDirectory, settles any name clash, then writes what GetCidLines, GetMVLines or
 * getInspLines build. The .cid and .inspmaps exports first write working files into a freshly
 * recreated subfolder and then package them. Sanitizing must come before building, because the
 * builders paste the titles into markup unescaped. The Create methods return the written path,
 * "Cancel" when the user backs out, or an empty string on empty input or any exception.
 */
using System.Windows.Documents;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace WritingHelper
{
    /// <summary>
    /// Apart from the output folder field it keeps no state between calls; the working subfolders
    /// cid_creator and insp_creator are deleted and recreated at the start of each export that uses
    /// them.
    /// </summary>
    internal class ExportToMindMap
    {
        #region CmapTools

        /// <summary>
        /// Ends in a backslash, so every path below is formed by plain string concatenation, such
        /// as folder + "cid_creator\\" or folder + title + ".xml". The folder is created on demand,
        /// either by CreateDirectory on a working subfolder, which also builds missing parents, or
        /// explicitly in CreateMindViewfile.
        /// </summary>
        private string MindMapCreationDirectory = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\Talsatec Software\\TalsatecWritingHelper\\MindMaps\\";

        /// <summary>
        /// Builds the .cid diagram XML one tag per string: the center is item Id 0, children take
        /// even Ids 2, 4, 6 and the links between them odd Ids 1, 3, 5. The center is drawn at x 33
        /// and the children in a column at x 81, spaced 24 apart and centred vertically on the
        /// center. Texts are inserted unescaped, so callers pass them through ConvertToValidXml
        /// first. A null list throws, and an empty list yields just the center with no attachments
        /// or links.
        /// </summary>
        public List<string> GetCidLines(string centerNodeContent, List<string> childNodes)
        {
            // Next child item Id; it steps by 2 so the odd numbers stay free for the links built
            // later. It is used twice, first for the Attachments and then, after a reset, for the
            // Node Id attributes, and both passes must give the same sequence.
            int childConnection = 2;
            // Starts at the center's y of 101, taken from its Bounds, and is moved up so that the
            // column of children, each 24 apart, is centred on that y.
            int childRectBottom = 101;

            if(childNodes.Count > 0)
            {
                // Even count n: the middle falls between two children, hence the extra 12, half of
                // 24. For 4 children: 101 - (2*24 - 12) = 65, giving 65, 89, 113, 137, whose
                // middle is 101.
                if(childNodes.Count % 2 == 0)
                {
                    childRectBottom -= ((childNodes.Count / 2) * 24) - 12;
                }
                else
                {
                    // Odd count: the middle child sits exactly at 101. For 3 children: 101 - 1*24
                    // = 77, giving 77, 101, 125; a single child stays at 101.
                    childRectBottom -= ((childNodes.Count - 1) / 2) * 24;
                }
            }

            List<string> cidLines = new List<string>();
            cidLines.Add("<Diagram Version=\"17\">");
            cidLines.Add("<Nodes>");
            cidLines.Add("<Node Class=\"std:ShapeNode\" Id=\"0\" Version=\"1\">");
            // Center box: x 33, y 101, width 28, height 14, so its right edge is 61 and its
            // vertical middle is 108. The link Points below start at exactly 61, 108, so these
            // numbers must change together.
            cidLines.Add("<Bounds>33, 101, 28, 14</Bounds>");
            cidLines.Add("<ZIndex>0</ZIndex>");
            cidLines.Add("<LayerIndex>-1</LayerIndex>");
            cidLines.Add("<HyperLink />");
            cidLines.Add("<ToolTip />");
            cidLines.Add("<Locked>False</Locked>");
            cidLines.Add("<Visible>True</Visible>");
            cidLines.Add("<Printable>True</Printable>");
            cidLines.Add("<Brush Id=\"0\" />");
            cidLines.Add("<Pen>");
            cidLines.Add("<Brush Id=\"1\" />");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0.5</Width>");
            cidLines.Add("</Pen>");
            cidLines.Add("<Font>");
            cidLines.Add("<Name>Segoe UI</Name>");
            cidLines.Add("<Size>12</Size>");
            cidLines.Add("<Unit>3</Unit>");
            cidLines.Add("<Bold>False</Bold>");
            cidLines.Add("<Italic>False</Italic>");
            cidLines.Add("<Underline>False</Underline>");
            cidLines.Add("<Strikeout>False</Strikeout>");
            cidLines.Add("<GdiCharSet>1</GdiCharSet>");
            cidLines.Add("</Font>");
            cidLines.Add("<ShadowOffsetX>1</ShadowOffsetX>");
            cidLines.Add("<ShadowOffsetY>1</ShadowOffsetY>");
            cidLines.Add("<SubordinateGroup>");
            // The center is the main item of a subordinate group whose attachments are the
            // children, listed in the same order as the child Node elements that follow.
            cidLines.Add("<MainItem Id=\"0\" ClassId=\"std:ShapeNode\" Version=\"1\" />");
            cidLines.Add("<Attachments>");

            foreach (string childNode in childNodes)
            {
                cidLines.Add("<Attachment>");
                // References the Id attribute the matching child Node will carry: 2 for the first
                // child, 4 for the second, and so on.
                cidLines.Add($"<Item Id=\"{childConnection}\" ClassId=\"std:ShapeNode\" Version=\"1\" />");
                cidLines.Add("<Type>0</Type>");
                cidLines.Add("<Data>0</Data>");
                cidLines.Add("<Percents>0, 0, 0, 0</Percents>");
                cidLines.Add("</Attachment>");

                childConnection += 2;
            }

            // This reset is required because the node loop reuses childConnection for the child
            // Node Id attributes. Without it the first child would get Id 2n+2 instead of 2 and
            // would no longer match its attachment or its link's Destination.
            childConnection = 2;

            cidLines.Add("</Attachments>");
            cidLines.Add("<Visible>True</Visible>");
            cidLines.Add("<AutoDeleteItems>False</AutoDeleteItems>");
            cidLines.Add("<Expandable>False</Expandable>");
            cidLines.Add("<FollowMasterRotation>0</FollowMasterRotation>");
            cidLines.Add("<PrevRect>33, 101, 28, 14</PrevRect>");
            cidLines.Add("<FollowMasterContainment>False</FollowMasterContainment>");
            cidLines.Add("</SubordinateGroup>");
            cidLines.Add("<Weight>1</Weight>");
            cidLines.Add("<IgnoreLayout>False</IgnoreLayout>");
            cidLines.Add("<Tag>");
            cidLines.Add("<id xmlns=\"urn:v\">0</id>");
            // The rich-text tag holds only an empty styled paragraph; the label that is shown
            // comes from the Text element written further down.
            cidLines.Add("<rtf xmlns=\"urn:v\">&lt;DIV STYLE=\"text-align:Left;font-family:Segoe UI;font-style:normal;font-weight:normal;font-size:12;color:#000000;\"&gt;&lt;P /&gt;&lt;/DIV&gt;</rtf>");
            // Fixed time-stamp strings, written the same on every export rather than taken from
            // the clock.
            cidLines.Add("<timeStampDate xmlns=\"urn:v\">9/10/2021</timeStampDate>");
            cidLines.Add("<timeStampTime xmlns=\"urn:v\">2:29:13 PM</timeStampTime>");
            cidLines.Add("<hasSound xmlns=\"urn:v\">False</hasSound>");
            cidLines.Add("<isDecorator xmlns=\"urn:v\">False</isDecorator>");
            cidLines.Add("</Tag>");
            cidLines.Add("<Id>0</Id>");
            cidLines.Add("<TextPadding>0, 0, 0, 0</TextPadding>");
            cidLines.Add("<TextBrush Id=\"1\" />");
            cidLines.Add("<Obstacle>True</Obstacle>");
            cidLines.Add("<AllowIncomingLinks>True</AllowIncomingLinks>");
            cidLines.Add("<AllowOutgoingLinks>True</AllowOutgoingLinks>");
            cidLines.Add("<EnabledHandles>1023</EnabledHandles>");
            cidLines.Add("<Expanded>True</Expanded>");
            // The center is written as Expandable True, while every child below is written as
            // False.
            cidLines.Add("<Expandable>True</Expandable>");
            cidLines.Add("<RotationAngle>0</RotationAngle>");
            cidLines.Add("<Effects />");
            cidLines.Add("<HandlesStyle>8</HandlesStyle>");
            cidLines.Add("<Shape Id=\"RoundRect\" />");
            cidLines.Add("<ShapeOrientation>0</ShapeOrientation>");
            // Unescaped insertion: a remaining &, < or > would make the file invalid XML, which is
            // why CreateCidfile strips them before calling here. Quotes are harmless in element
            // content.
            cidLines.Add($"<Text>{centerNodeContent}</Text>");
            cidLines.Add("<TextFormat>");
            cidLines.Add("<Alignment>1</Alignment>");
            cidLines.Add("<Flags>16384</Flags>");
            cidLines.Add("<LineAlignment>1</LineAlignment>");
            cidLines.Add("<Trimming>1</Trimming>");
            cidLines.Add("</TextFormat>");
            cidLines.Add("<PolygonalTextLayout>True</PolygonalTextLayout>");
            cidLines.Add("<EnableStyledText>False</EnableStyledText>");
            cidLines.Add("<ImageUrl />");
            cidLines.Add("<ImageAlign>1</ImageAlign>");
            cidLines.Add("<RotateImage>True</RotateImage>");
            cidLines.Add("<RotateText>True</RotateText>");
            cidLines.Add("<Transparent>False</Transparent>");
            cidLines.Add("<CustomDraw>0</CustomDraw>");
            cidLines.Add("<AllowFlip>False</AllowFlip>");
            cidLines.Add("<FlipX>False</FlipX>");
            cidLines.Add("<FlipY>False</FlipY>");
            cidLines.Add("</Node>");

            // Child z-order runs 6, 8, 10; the links below use 5, 7, 9, so each link sits one step
            // under the child it points to.
            int zIndex = 6;
            // Consecutive ids 2, 3, 4 go into the inner Id and the Tag id, while the Node Id
            // attribute follows childConnection 2, 4, 6. For three children the (attribute, inner)
            // pairs are (2,2), (4,3) and (6,4).
            int childId = 2;

            foreach (string childNode in childNodes)
            {
                cidLines.Add($"<Node Class=\"std:ShapeNode\" Id=\"{childConnection}\" Version=\"1\">");
                // Children share x 81, which is 20 units right of the center's right edge at 61,
                // and take the y worked out above. Each box is 28 by 14, like the center.
                cidLines.Add($"<Bounds>81, {childRectBottom}, 28, 14</Bounds>");
                cidLines.Add($"<ZIndex>{zIndex}</ZIndex>");
                cidLines.Add("<LayerIndex>-1</LayerIndex>");
                cidLines.Add("<HyperLink />");
                cidLines.Add("<ToolTip />");
                cidLines.Add("<Locked>False</Locked>");
                cidLines.Add("<Visible>True</Visible>");
                cidLines.Add("<Printable>True</Printable>");
                cidLines.Add("<Brush Id=\"0\"/>");
                cidLines.Add("<Pen>");
                cidLines.Add("<Brush Id=\"1\"/>");
                cidLines.Add("<Color>#FF000000</Color>");
                cidLines.Add("<DashOffset>0</DashOffset>");
                cidLines.Add("<DashStyle>0</DashStyle>");
                cidLines.Add("<LineJoint>0</LineJoint>");
                cidLines.Add("<MiterLimit>10</MiterLimit>");
                cidLines.Add("<Width>0.5</Width>");
                cidLines.Add("</Pen>");
                cidLines.Add("<Font>");
                cidLines.Add("<Name>Segoe UI</Name>");
                cidLines.Add("<Size>12</Size>");
                cidLines.Add("<Unit>3</Unit>");
                cidLines.Add("<Bold>False</Bold>");
                cidLines.Add("<Italic>False</Italic>");
                cidLines.Add("<Underline>False</Underline>");
                cidLines.Add("<Strikeout>False</Strikeout>");
                cidLines.Add("<GdiCharSet>1</GdiCharSet>");
                cidLines.Add("</Font>");
                cidLines.Add("<ShadowOffsetX>1</ShadowOffsetX>");
                cidLines.Add("<ShadowOffsetY>1</ShadowOffsetY>");
                cidLines.Add("<Weight>1</Weight>");
                cidLines.Add("<IgnoreLayout>False</IgnoreLayout>");
                cidLines.Add("<Tag>");
                cidLines.Add($"<id xmlns=\"urn:v\">{childId}</id>");
                cidLines.Add("<rtf xmlns=\"urn:v\">&lt;DIV STYLE=\"text-align:Left;font-family:Segoe UI;font-style:normal;font-weight:normal;font-size:12;color:#000000;\"&gt;&lt;P /&gt;&lt;/DIV&gt;</rtf>");
                cidLines.Add("<timeStampDate xmlns=\"urn:v\">9/10/2021</timeStampDate>");
                cidLines.Add("<timeStampTime xmlns=\"urn:v\">2:30:10 PM</timeStampTime>");
                cidLines.Add("<hasSound xmlns=\"urn:v\">False</hasSound>");
                cidLines.Add("<isDecorator xmlns=\"urn:v\">False</isDecorator>");
                cidLines.Add("</Tag>");
                cidLines.Add($"<Id>{childId}</Id>");
                cidLines.Add("<TextPadding>0, 0, 0, 0</TextPadding>");
                cidLines.Add("<TextBrush Id=\"1\" />");
                cidLines.Add("<Obstacle>True</Obstacle>");
                cidLines.Add("<AllowIncomingLinks>True</AllowIncomingLinks>");
                cidLines.Add("<AllowOutgoingLinks>True</AllowOutgoingLinks>");
                cidLines.Add("<EnabledHandles>1023</EnabledHandles>");
                cidLines.Add("<Expanded>True</Expanded>");
                cidLines.Add("<Expandable>False</Expandable>");
                cidLines.Add("<RotationAngle>0</RotationAngle>");
                cidLines.Add("<Effects />");
                cidLines.Add("<HandlesStyle>8</HandlesStyle>");
                cidLines.Add("<Shape Id=\"RoundRect\" />");
                cidLines.Add("<ShapeOrientation>0</ShapeOrientation>");
                // Child label, inserted unescaped like the center text, so it too relies on the
                // caller's ConvertToValidXml pass.
                cidLines.Add($"<Text>{childNode}</Text>");
                cidLines.Add("<TextFormat>");
                cidLines.Add("<Alignment>1</Alignment>");
                cidLines.Add("<Flags>16384</Flags>");
                cidLines.Add("<LineAlignment>1</LineAlignment>");
                cidLines.Add("<Trimming>1</Trimming>");
                cidLines.Add("</TextFormat>");
                cidLines.Add("<PolygonalTextLayout>True</PolygonalTextLayout>");
                cidLines.Add("<EnableStyledText>False</EnableStyledText>");
                cidLines.Add("<ImageUrl />");
                cidLines.Add("<ImageAlign>1</ImageAlign>");
                cidLines.Add("<RotateImage>True</RotateImage>");
                cidLines.Add("<RotateText>True</RotateText>");
                cidLines.Add("<Transparent>False</Transparent>");
                cidLines.Add("<CustomDraw>0</CustomDraw>");
                cidLines.Add("<AllowFlip>False</AllowFlip>");
                cidLines.Add("<FlipX>False</FlipX>");
                cidLines.Add("<FlipY>False</FlipY>");
                cidLines.Add("</Node>");

                // All four counters advance together, so the next child gets the next even Id, the
                // next z-order, the next inner id and a y 24 lower.
                childConnection += 2;
                zIndex += 2;
                childId++;
                childRectBottom += 24;
            }

            cidLines.Add("</Nodes>");
            cidLines.Add("<Links>");

            // Link Ids are the odd numbers between the child Ids: 1, 3, 5.
            int newLink = 1;
            // Destination of each link, stepping 2, 4, 6 exactly like the child Node Id
            // attributes, so link k ends at child k.
            int connectionTo = 2;

            // Link z-order restarts at 5, so each link lies one below its child (child 6, link 5).
            zIndex = 5;

            // The node loop left this value 24*n past its start, so it is recomputed with the same
            // formula. The link endpoints then land on the same y values the children were given.
            childRectBottom = 101;

            if (childNodes.Count > 0)
            {
                if (childNodes.Count % 2 == 0)
                {
                    childRectBottom -= ((childNodes.Count / 2) * 24) - 12;
                }
                else
                {
                    childRectBottom -= ((childNodes.Count - 1) / 2) * 24;
                }
            }

            foreach (string id in childNodes)
            {
                cidLines.Add($"<Link Class=\"std:DiagramLink\" Id=\"{newLink}\" Version=\"2\">");
                // Every link carries the same fixed Bounds; only the end point in Points and the
                // Destination differ between links.
                cidLines.Add($"<Bounds>46.30208, 77.78749, 53.975, 31.75</Bounds>");
                cidLines.Add($"<ZIndex>{zIndex}</ZIndex>");
                cidLines.Add("<LayerIndex>-1</LayerIndex>");
                cidLines.Add("<HyperLink />");
                cidLines.Add("<ToolTip />");
                cidLines.Add("<Locked>False</Locked>");
                cidLines.Add("<Visible>True</Visible>");
                cidLines.Add("<Printable>True</Printable>");
                cidLines.Add("<Pen>");
                cidLines.Add("<Color>#FF000000</Color>");
                cidLines.Add("<DashOffset>0</DashOffset>");
                cidLines.Add("<DashStyle>0</DashStyle>");
                cidLines.Add("<LineJoint>0</LineJoint>");
                cidLines.Add("<MiterLimit>10</MiterLimit>");
                cidLines.Add("<Width>0.5</Width>");
                cidLines.Add("</Pen>");
                cidLines.Add("<ShadowOffsetX>1</ShadowOffsetX>");
                cidLines.Add("<ShadowOffsetY>1</ShadowOffsetY>");
                cidLines.Add("<Weight>1</Weight>");
                cidLines.Add("<IgnoreLayout>False</IgnoreLayout>");
                cidLines.Add("<TextPadding>0, 0, 0, 0</TextPadding>");
                cidLines.Add("<Origin Id=\"0\" ClassId=\"std:ShapeNode\" Version=\"1\" />");
                // Relative positions are percentages of the node's box. On the center, 100, 50 is
                // 33 + 28 = 61 across and 101 + 7 = 108 down, matching the fixed first point; on a
                // child, 0, 50 is its left edge at mid-height.
                cidLines.Add("<OriginRelative>100, 50</OriginRelative>");
                cidLines.Add("<OriginAnchor>-1</OriginAnchor>");
                cidLines.Add($"<Destination Id=\"{connectionTo}\" ClassId=\"std:ShapeNode\" Version=\"1\" />");
                cidLines.Add("<DestinationRelative>0, 50</DestinationRelative>");
                cidLines.Add("<DestinationAnchor>-1</DestinationAnchor>");
                cidLines.Add("<Shape>1</Shape>");
                cidLines.Add("<SegmentCount>1</SegmentCount>");
                cidLines.Add("<Points>");
                cidLines.Add("<Point>61, 108</Point>");
                // Ends at the child's left edge, half its height of 14 below its y: a child at y
                // 77 gets the end point 81, 84.
                cidLines.Add($"<Point>81, {childRectBottom + 7}</Point>");
                cidLines.Add("</Points>");
                cidLines.Add("<Dynamic>True</Dynamic>");
                cidLines.Add("<RetainForm>False</RetainForm>");
                cidLines.Add("<AutoRoute>False</AutoRoute>");
                cidLines.Add("<AutoSnapToNode>False</AutoSnapToNode>");
                cidLines.Add("<CascadeOrientation>0</CascadeOrientation>");
                cidLines.Add("<CascadeStartHorizontal>True</CascadeStartHorizontal>");
                cidLines.Add("<Text />");
                cidLines.Add("<TextStyle>2</TextStyle>");
                cidLines.Add("<HeadPen>");
                cidLines.Add("<Color>#FF000000</Color>");
                cidLines.Add("<DashOffset>0</DashOffset>");
                cidLines.Add("<DashStyle>0</DashStyle>");
                cidLines.Add("<LineJoint>0</LineJoint>");
                cidLines.Add("<MiterLimit>10</MiterLimit>");
                cidLines.Add("<Width>0.5</Width>");
                cidLines.Add("</HeadPen>");
                cidLines.Add("<HeadShape Id=\"Triangle\" />");
                cidLines.Add("<HeadShapeSize>5</HeadShapeSize>");
                cidLines.Add("<BaseShapeSize>5</BaseShapeSize>");
                cidLines.Add("<IntermediateShapeSize>5</IntermediateShapeSize>");
                cidLines.Add("<CustomDraw>0</CustomDraw>");
                cidLines.Add("<DrawCrossings>True</DrawCrossings>");
                cidLines.Add("<HandlesStyle>1</HandlesStyle>");
                cidLines.Add("<AllowMoveStart>True</AllowMoveStart>");
                cidLines.Add("<AllowMoveEnd>True</AllowMoveEnd>");
                cidLines.Add("<HeadBrush Id=\"1\" />");
                cidLines.Add("</Link>");

                // Advances in step with the node loop: the next link is Id +2, targets the next
                // child, sits 2 higher in z-order and ends 24 lower.
                newLink += 2;
                connectionTo += 2;
                zIndex += 2;
                childRectBottom += 24;
            }

            cidLines.Add("</Links>");

            cidLines.Add("<Properties>");
            // Derived from the child count: 3 children give 3*3 + 2 = 11, and no children give 2.
            cidLines.Add($"<ItemCounter>{(childNodes.Count * 3) + 2}</ItemCounter>");
            cidLines.Add("<LinkHeadShape Id=\"Triangle\"/>");
            cidLines.Add("<LinkHeadShapeSize>5</LinkHeadShapeSize>");
            cidLines.Add("<LinkBaseShapeSize>5</LinkBaseShapeSize>");
            cidLines.Add("<LinkIntermediateShapeSize>5</LinkIntermediateShapeSize>");
            cidLines.Add("<AlignToGrid>True</AlignToGrid>");
            cidLines.Add("<ShowGrid>False</ShowGrid>");
            cidLines.Add("<GridStyle>0</GridStyle>");
            cidLines.Add("<GridColor>#FF8C8C96</GridColor>");
            cidLines.Add("<GridSizeX>2</GridSizeX>");
            cidLines.Add("<GridSizeY>2</GridSizeY>");
            cidLines.Add("<GridOffsetX>NaN</GridOffsetX>");
            cidLines.Add("<GridOffsetY>NaN</GridOffsetY>");
            cidLines.Add("<ShadowBrush Id=\"2\"/>");
            cidLines.Add("<ShadowsStyle>0</ShadowsStyle>");
            cidLines.Add("<ShadowOffsetX>1</ShadowOffsetX>");
            cidLines.Add("<ShadowOffsetY>1</ShadowOffsetY>");
            cidLines.Add("<ImageAlign>2</ImageAlign>");
            cidLines.Add("<TextColor>#FF000000</TextColor>");
            cidLines.Add("<LinkStyle>1</LinkStyle>");
            cidLines.Add("<LinkSegments>1</LinkSegments>");
            // Document Bounds and MinBounds are fixed values and do not grow with the number of
            // children.
            cidLines.Add("<Bounds>0,0,184.6792,230.9812</Bounds>");
            cidLines.Add("<TableRowsCount>4</TableRowsCount>");
            cidLines.Add("<TableColumnsCount>2</TableColumnsCount>");
            cidLines.Add("<TableColumnWidth>18</TableColumnWidth>");
            cidLines.Add("<TableRowHeight>5</TableRowHeight>");
            cidLines.Add("<TableCaptionHeight>5</TableCaptionHeight>");
            cidLines.Add("<TableCaption>Table</TableCaption>");
            cidLines.Add("<LinkCascadeOrientation>0</LinkCascadeOrientation>");
            cidLines.Add("<TableCellBorders>2</TableCellBorders>");
            cidLines.Add("<AutoHighlightRows>False</AutoHighlightRows>");
            cidLines.Add("<NodesExpandable>False</NodesExpandable>");
            cidLines.Add("<TablesScrollable>False</TablesScrollable>");
            cidLines.Add("<ToolTip/>");
            cidLines.Add("<DefaultTextFormat>");
            cidLines.Add("<Alignment>1</Alignment>");
            cidLines.Add("<Flags>16384</Flags>");
            cidLines.Add("<LineAlignment>1</LineAlignment>");
            cidLines.Add("<Trimming>1</Trimming>");
            cidLines.Add("</DefaultTextFormat>");
            cidLines.Add("<Font>");
            cidLines.Add("<Name>Microsoft Sans Serif</Name>");
            cidLines.Add("<Size>9.75</Size>");
            cidLines.Add("<Unit>3</Unit>");
            cidLines.Add("<Bold>False</Bold>");
            cidLines.Add("<Italic>False</Italic>");
            cidLines.Add("<Underline>False</Underline>");
            cidLines.Add("<Strikeout>False</Strikeout>");
            cidLines.Add("<GdiCharSet>1</GdiCharSet>");
            cidLines.Add("</Font>");
            cidLines.Add("<ImageDpiX>0</ImageDpiX>");
            cidLines.Add("<ImageDpiY>0</ImageDpiY>");
            cidLines.Add("<DefaultShape Id=\"RoundRect\"/>");
            cidLines.Add("<ShapePen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</ShapePen>");
            cidLines.Add("<LinkPen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</LinkPen>");
            cidLines.Add("<TablePen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</TablePen>");
            cidLines.Add("<ContainerHighlightPen>");
            cidLines.Add("<Color>#FF87CEFA</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0.5</Width>");
            cidLines.Add("</ContainerHighlightPen>");
            cidLines.Add("<ShapeBrush Id=\"3\"/>");
            cidLines.Add("<LinkBrush Id=\"4\"/>");
            cidLines.Add("<TableBrush Id=\"5\"/>");
            cidLines.Add("<Brush Id=\"6\"/>");
            cidLines.Add("<RowHighlightBrush Id=\"7\"/>");
            cidLines.Add("<ShapeHandlesStyle>8</ShapeHandlesStyle>");
            cidLines.Add("<TableHandlesStyle>2</TableHandlesStyle>");
            cidLines.Add("<AllowLinksRepeat>False</AllowLinksRepeat>");
            cidLines.Add("<AllowUnconnectedLinks>True</AllowUnconnectedLinks>");
            cidLines.Add("<AllowUnanchoredLinks>True</AllowUnanchoredLinks>");
            cidLines.Add("<PolygonalTextLayout>False</PolygonalTextLayout>");
            cidLines.Add("<ShapeOrientation>0</ShapeOrientation>");
            cidLines.Add("<RouteLinks>False</RouteLinks>");
            cidLines.Add("<LinksRetainForm>False</LinksRetainForm>");
            cidLines.Add("<LinkTextStyle>0</LinkTextStyle>");
            cidLines.Add("<TableConnectionStyle>1</TableConnectionStyle>");
            cidLines.Add("<MeasureUnit>6</MeasureUnit>");
            cidLines.Add("<MinBounds>0,0,184.6792,230.9812</MinBounds>");
            cidLines.Add("<ExpandBtnPos>0</ExpandBtnPos>");
            cidLines.Add("<EnableStyledText>False</EnableStyledText>");
            cidLines.Add("<LinkText/>");
            cidLines.Add("<ShapeText/>");
            cidLines.Add("<LinkCrossings>0</LinkCrossings>");
            cidLines.Add("<CrossRadius>1.5</CrossRadius>");
            cidLines.Add("<AutoSnapLinks>False</AutoSnapLinks>");
            cidLines.Add("<AutoSnapDistance>16</AutoSnapDistance>");
            cidLines.Add("<LinkHandlesStyle>1</LinkHandlesStyle>");
            cidLines.Add("<RoundedLinks>False</RoundedLinks>");
            cidLines.Add("<RoundedLinksRadius>2</RoundedLinksRadius>");
            cidLines.Add("<EnableLanes>False</EnableLanes>");
            cidLines.Add("<Lane>");
            cidLines.Add("<LeftMargin>0</LeftMargin>");
            cidLines.Add("<TopMargin>0</TopMargin>");
            cidLines.Add("<MinHeaderSize>10</MinHeaderSize>");
            cidLines.Add("<DefaultFont>");
            cidLines.Add("<Name>Microsoft Sans Serif</Name>");
            cidLines.Add("<Size>9</Size>");
            cidLines.Add("<Unit>3</Unit>");
            cidLines.Add("<Bold>False</Bold>");
            cidLines.Add("<Italic>False</Italic>");
            cidLines.Add("<Underline>False</Underline>");
            cidLines.Add("<Strikeout>False</Strikeout>");
            cidLines.Add("<GdiCharSet>1</GdiCharSet>");
            cidLines.Add("</DefaultFont>");
            cidLines.Add("<HookHeaders>True</HookHeaders>");
            cidLines.Add("<HeadersOnTop>True</HeadersOnTop>");
            cidLines.Add("<AlignCells>True</AlignCells>");
            cidLines.Add("<RowWidths/>");
            cidLines.Add("<ColumnHeights/>");
            cidLines.Add("<AllowResizeHeaders>True</AllowResizeHeaders>");
            cidLines.Add("<Columns>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("<Height>0</Height>");
            cidLines.Add("<ResizeType>1</ResizeType>");
            cidLines.Add("<Title/>");
            cidLines.Add("<RotateTitle>False</RotateTitle>");
            cidLines.Add("<TitleColor>#FF000000</TitleColor>");
            cidLines.Add("<Style>");
            cidLines.Add("<BackgroundBrush Id=\"8\"/>");
            cidLines.Add("<LeftBorderPen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</LeftBorderPen>");
            cidLines.Add("<TopBorderPen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</TopBorderPen>");
            cidLines.Add("<RightBorderPen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</RightBorderPen>");
            cidLines.Add("<BottomBorderPen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</BottomBorderPen>");
            cidLines.Add("</Style>");
            cidLines.Add("<SubHeaders/>");
            cidLines.Add("</Columns>");
            cidLines.Add("<Rows>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("<Height>0</Height>");
            cidLines.Add("<ResizeType>1</ResizeType>");
            cidLines.Add("<Title/>");
            cidLines.Add("<RotateTitle>False</RotateTitle>");
            cidLines.Add("<TitleColor>#FF000000</TitleColor>");
            cidLines.Add("<Style>");
            cidLines.Add("<BackgroundBrush Id=\"8\"/>");
            cidLines.Add("<LeftBorderPen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</LeftBorderPen>");
            cidLines.Add("<TopBorderPen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</TopBorderPen>");
            cidLines.Add("<RightBorderPen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</RightBorderPen>");
            cidLines.Add("<BottomBorderPen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</BottomBorderPen>");
            cidLines.Add("</Style>");
            cidLines.Add("<SubHeaders/>");
            cidLines.Add("</Rows>");
            cidLines.Add("<Cells ColumnCount=\"0\" RowCount=\"0\"/>");
            cidLines.Add("</Lane>");
            cidLines.Add("<ContainerMargin>10</ContainerMargin>");
            cidLines.Add("<ContainerMinimumSize>50,40</ContainerMinimumSize>");
            cidLines.Add("<ContainerCaption>Container</ContainerCaption>");
            cidLines.Add("<ContainerCaptionHeight>5</ContainerCaptionHeight>");
            cidLines.Add("<ContainersFoldable>True</ContainersFoldable>");
            cidLines.Add("<ShapeCustomDraw>0</ShapeCustomDraw>");
            cidLines.Add("<SelectAfterCreate>False</SelectAfterCreate>");
            cidLines.Add("<AutoResize>2</AutoResize>");
            cidLines.Add("<RestrictItemsToBounds>0</RestrictItemsToBounds>");
            cidLines.Add("<SnapToAnchor>1</SnapToAnchor>");
            cidLines.Add("<AllowSplitLinks>True</AllowSplitLinks>");
            cidLines.Add("<AllowSelfLoops>False</AllowSelfLoops>");
            cidLines.Add("<ExpandOnIncoming>False</ExpandOnIncoming>");
            cidLines.Add("<RecursiveExpand>False</RecursiveExpand>");
            cidLines.Add("<MergeThreshold>0</MergeThreshold>");
            cidLines.Add("<ShowAnchors>2</ShowAnchors>");
            cidLines.Add("<SelectionOnTop>True</SelectionOnTop>");
            cidLines.Add("<AdjustmentHandlesSize>2</AdjustmentHandlesSize>");
            cidLines.Add("<ShowHandlesOnDrag>True</ShowHandlesOnDrag>");
            cidLines.Add("<ShowDisabledHandles>True</ShowDisabledHandles>");
            cidLines.Add("<TableStyle>0</TableStyle>");
            cidLines.Add("<LinkEndsMovable>True</LinkEndsMovable>");
            cidLines.Add("<DynamicLinks>True</DynamicLinks>");
            cidLines.Add("<HitTestPriority>1</HitTestPriority>");
            cidLines.Add("<AllowMultipleSelection>True</AllowMultipleSelection>");
            cidLines.Add("<LinkBranchIndicator>0</LinkBranchIndicator>");
            cidLines.Add("<BranchIndicatorSize>4</BranchIndicatorSize>");
            cidLines.Add("<BranchIndicatorColor>#FF90EE90</BranchIndicatorColor>");
            cidLines.Add("<LinkMergeIndicator>0</LinkMergeIndicator>");
            cidLines.Add("<MergeIndicatorSize>4</MergeIndicatorSize>");
            cidLines.Add("<MergeIndicatorColor>#FF90EE90</MergeIndicatorColor>");
            cidLines.Add("<ActiveItemHandlesStyle>");
            cidLines.Add("<HandlePen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</HandlePen>");
            cidLines.Add("<HandleBrush Id=\"8\"/>");
            cidLines.Add("<DashPen>");
            cidLines.Add("<Brush Id=\"9\"/>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</DashPen>");
            cidLines.Add("<HatchBrush Id=\"10\"/>");
            cidLines.Add("<PatternBrush Id=\"11\"/>");
            cidLines.Add("<ControlPointBrush Id=\"12\"/>");
            cidLines.Add("</ActiveItemHandlesStyle>");
            cidLines.Add("<SelectedItemHandlesStyle>");
            cidLines.Add("<HandlePen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</HandlePen>");
            cidLines.Add("<HandleBrush Id=\"13\"/>");
            cidLines.Add("<DashPen>");
            cidLines.Add("<Brush Id=\"14\"/>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</DashPen>");
            cidLines.Add("<HatchBrush Id=\"10\"/>");
            cidLines.Add("<PatternBrush Id=\"11\"/>");
            cidLines.Add("<ControlPointBrush Id=\"12\"/>");
            cidLines.Add("</SelectedItemHandlesStyle>");
            cidLines.Add("<DisabledHandlesStyle>");
            cidLines.Add("<HandlePen>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</HandlePen>");
            cidLines.Add("<HandleBrush Id=\"15\"/>");
            cidLines.Add("<DashPen>");
            cidLines.Add("<Brush Id=\"9\"/>");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("<DashOffset>0</DashOffset>");
            cidLines.Add("<DashStyle>0</DashStyle>");
            cidLines.Add("<LineJoint>0</LineJoint>");
            cidLines.Add("<MiterLimit>10</MiterLimit>");
            cidLines.Add("<Width>0</Width>");
            cidLines.Add("</DashPen>");
            cidLines.Add("<HatchBrush Id=\"10\"/>");
            cidLines.Add("<PatternBrush Id=\"11\"/>");
            cidLines.Add("<ControlPointBrush Id=\"12\"/>");
            cidLines.Add("</DisabledHandlesStyle>");
            cidLines.Add("</Properties>");
            cidLines.Add("<Effects />");
            cidLines.Add("<Selection />");
            cidLines.Add("<Style Id=\"0\" />");
            cidLines.Add("<Theme>");
            cidLines.Add("<Style TargetType=\"std:DiagramLink\" Class=\"std:DiagramLinkStyle\" Version=\"1\">");
            cidLines.Add("<Property Name=\"Brush\">");
            cidLines.Add("<Value Type=\"100\">");
            cidLines.Add("<Brush Id=\"1\" />");
            cidLines.Add("</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"Stroke\">");
            cidLines.Add("<Value Type=\"100\">");
            cidLines.Add("<Brush Id=\"1\" />");
            cidLines.Add("</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"StrokeThickness\">");
            cidLines.Add("<Value Type=\"6\">0.5</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"HeadStrokeThickness\">");
            cidLines.Add("<Value Type=\"6\">0.5</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("</Style>");
            cidLines.Add("<Style TargetType=\"std:Diagram\" Class=\"std:DiagramStyle\" Version=\"1\">");
            cidLines.Add("<Property Name=\"FontFamily\">");
            cidLines.Add("<Value Type=\"1\">Segoe UI</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"FontSize\">");
            cidLines.Add("<Value Type=\"11\">12</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"FontStyle\">");
            cidLines.Add("<Value Type=\"a:FontStyle\">0</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"FontUnit\">");
            cidLines.Add("<Value Type=\"a:FontUnit\">3</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"Brush\">");
            cidLines.Add("<Value Type=\"100\">");
            cidLines.Add("<Brush Id=\"0\" />");
            cidLines.Add("</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"TextBrush\">");
            cidLines.Add("<Value Type=\"100\">");
            cidLines.Add("<Brush Id=\"1\" />");
            cidLines.Add("</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("</Style>");
            cidLines.Add("<Style TargetType=\"std:ShapeNode\" Class=\"std:ShapeNodeStyle\" Version=\"1\">");
            cidLines.Add("<Property Name=\"Brush\">");
            cidLines.Add("<Value Type=\"100\">");
            cidLines.Add("<Brush Id=\"0\" />");
            cidLines.Add("</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"Stroke\">");
            cidLines.Add("<Value Type=\"100\">");
            cidLines.Add("<Brush Id=\"1\" />");
            cidLines.Add("</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"StrokeThickness\">");
            cidLines.Add("<Value Type=\"6\">0.5</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("</Style>");
            cidLines.Add("</Theme>");
            cidLines.Add("<Resources>");
            cidLines.Add("<Styles>");
            cidLines.Add("<Style Index=\"0\" Class=\"std:DiagramStyle\" Version=\"1\">");
            cidLines.Add("<Property Name=\"FontFamily\">");
            cidLines.Add("<Value Type=\"1\">Segoe UI</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"FontSize\">");
            cidLines.Add("<Value Type=\"11\">12</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("<Property Name=\"FontStyle\">");
            cidLines.Add("<Value Type=\"a:FontStyle\">0</Value>");
            cidLines.Add("</Property>");
            cidLines.Add("</Style>");
            cidLines.Add("</Styles>");
            cidLines.Add("<Effects />");
            // Brush Id values used by the nodes, pens and styles above refer to these Index
            // entries. The entries are not in index order, so find them by Index rather than by
            // position when changing a colour.
            cidLines.Add("<Brushes>");
            cidLines.Add("<Brush Index=\"13\" Type=\"Solid\">");
            cidLines.Add("<Color>#FFD3D3D3</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"6\" Type=\"Solid\">");
            cidLines.Add("<Color>#FFB0E0E6</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"11\" Type=\"Pattern\">");
            cidLines.Add("<ForeColor>#FF000000</ForeColor>");
            cidLines.Add("<BackColor>#32000000</BackColor>");
            cidLines.Add("<Style>12</Style>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"8\" Type=\"Solid\">");
            cidLines.Add("<Color>#FFFFFFFF</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"0\" Type=\"Solid\">");
            cidLines.Add("<Color>#FFFFFFC0</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"3\" Type=\"Solid\">");
            cidLines.Add("<Color>#FFDCDCFF</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"2\" Type=\"Solid\">");
            cidLines.Add("<Color>#96A9A9A9</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"14\" Type=\"Pattern\">");
            cidLines.Add("<ForeColor>#FFD3D3D3</ForeColor>");
            cidLines.Add("<BackColor>#FF000000</BackColor>");
            cidLines.Add("<Style>20</Style>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"5\" Type=\"Solid\">");
            cidLines.Add("<Color>#FFB4A0A0</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"7\" Type=\"Solid\">");
            cidLines.Add("<Color>#FFB9D1EA</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"1\" Type=\"Solid\">");
            cidLines.Add("<Color>#FF000000</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"9\" Type=\"Pattern\">");
            cidLines.Add("<ForeColor>#FFFFFFFF</ForeColor>");
            cidLines.Add("<BackColor>#FF000000</BackColor>");
            cidLines.Add("<Style>20</Style>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"12\" Type=\"Solid\">");
            cidLines.Add("<Color>#FFFFFF00</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"4\" Type=\"Solid\">");
            cidLines.Add("<Color>#FF78DCFF</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"15\" Type=\"Solid\">");
            cidLines.Add("<Color>#FFC80000</Color>");
            cidLines.Add("</Brush>");
            cidLines.Add("<Brush Index=\"10\" Type=\"Pattern\">");
            cidLines.Add("<ForeColor>#FF000000</ForeColor>");
            cidLines.Add("<BackColor>#FFFFFFFF</BackColor>");
            cidLines.Add("<Style>3</Style>");
            cidLines.Add("</Brush>");
            cidLines.Add("</Brushes>");
            cidLines.Add("<Images Count=\"0\" />");
            cidLines.Add("<Svgs Count=\"0\" />");
            cidLines.Add("<Stencils Count=\"0\" />");
            cidLines.Add("<Maps Count=\"0\" />");
            cidLines.Add("</Resources>");
            cidLines.Add("<Layers ActiveLayer=\"-1\"/>");
            cidLines.Add("</Diagram>");

            // One string per element or tag; CreateCidfile writes each one as its own line of
            // map.map.
            return cidLines;
        }

        /// <summary>
        /// Writes a .cid file. map.map (from GetCidLines) and settings.ini go into a fresh
        /// cid_creator folder, which is zipped, and the zip is copied under the final name, so the
        /// .cid is a zip archive holding those two entries. Returns the final path, "Cancel" if the
        /// user cancels a name clash, or an empty string when both inputs are empty or anything
        /// throws.
        /// </summary>
        public string CreateCidfile(string centerNode, List<string> childNodes)
        {
            try
            {
                // The early exit applies only when the center is empty and there are no children.
                // An empty center with children still exports, and the file name then becomes just
                // ".cid" because escapetitle yields an empty string.
                if(string.IsNullOrEmpty(centerNode) && (childNodes == null || childNodes.Count == 0))
                {
                    return "";
                }

                // Sanitized before anything else uses it, so both the file name from escapetitle
                // and the XML text come from the stripped string. A null center with children
                // throws here and ends in the catch, which returns an empty string.
                centerNode = ConvertToValidXml(centerNode);

                List<string> sanitizedChildNodes = new List<string>();

                // A null childNodes list with a non-empty center throws on this loop, and the
                // catch returns an empty string.
                foreach (string childNode in childNodes)
                {
                    sanitizedChildNodes.Add(ConvertToValidXml(childNode));
                }

                string cidFileDirectory = MindMapCreationDirectory + $"cid_creator\\";
                string SettingsFile = cidFileDirectory + $"settings.ini";

                // Cleared recursively first because the whole folder is zipped later; any file
                // left from an earlier run would otherwise end up inside the new .cid.
                if (Directory.Exists(cidFileDirectory))
                {
                    Directory.Delete(cidFileDirectory, true);
                }

                // Also creates MindMapCreationDirectory and its parents if they do not exist yet.
                Directory.CreateDirectory(cidFileDirectory);

                // Settings written into the archive beside map.map, one line per ini entry.
                List<string> SettingsFileLines = new List<string>()
                {
                    "[Settings]",
                    "Layout=0",
                    "LineStyle=0",
                    "LineWidth=0.5",
                    "Shadow=False",
                    "Grid=False",
                    "Emboss=False"
                };

                if(File.Exists(SettingsFile))
                {
                    File.Delete(SettingsFile);
                }

                File.WriteAllLines(SettingsFile, SettingsFileLines.ToArray());

                string MapFile = cidFileDirectory + $"map.map";
                // The zip is built in the parent folder, not inside cid_creator, so the archive is
                // not written into the folder it is reading from.
                string ZipFile = MindMapCreationDirectory + $"Created_Cid_File.zip";
                // The file name is the cleaned center title: a center of "Causes: war, famine"
                // becomes "Causes war famine.cid" after escapetitle removes the colon and the
                // comma.
                string FinalFile = MindMapCreationDirectory + $"{escapetitle(centerNode, false)}.cid";

                if(File.Exists(FinalFile))
                {
                    //Ask the user what they would like to do.
                    WritingHelper.Views.ChoiceDialog cD = new WritingHelper.Views.ChoiceDialog("A file with this name already exists", $"A visual map with the name \"{escapetitle(centerNode, false)}\" already exists.\nDo you want to overwrite it?", new List<string>() { "Replace", "Create New", "Cancel" });
                    // The user's choice is read from cD.DialogResult once ShowDialog returns, and
                    // it is matched against the three button labels passed in.
                    cD.ShowDialog();

                    // There is no default case: any result other than the three labels falls
                    // through, and the existing file is overwritten as with Replace.
                    switch (cD.DialogResult)
                    {
                        case "Replace":
                            //Keep the file name, as it is.  We're just going to overwrite.
                            break;

                        case "Create New":
                            //Rename the file so that we don't overwrite.
                            FinalFile = MindMapCreationDirectory + $"{escapetitle(centerNode, true)}.cid";
                            break;

                        case "Cancel":
                            //Remove the extracted cid file and references.  Tidy up, then return the cancel code.
                            if (Directory.Exists(cidFileDirectory))
                            {
                                Directory.Delete(cidFileDirectory, true);
                            }

                            // The caller must check for this literal string separately from the
                            // empty-string failure result.
                            return "Cancel";
                    }
                }

                if(File.Exists(MapFile))
                {
                    File.Delete(MapFile);
                }

                // Built from the sanitized texts; passing the raw childNodes here would let &, <
                // or > break the XML.
                List<string> MapXmlLines = GetCidLines(centerNode, sanitizedChildNodes);

                // The map data is written as map.map inside the working folder, next to
                // settings.ini.
                File.WriteAllLines(MapFile, MapXmlLines.ToArray());

                //Cleanup any existing files:
                if (File.Exists(FinalFile))
                {
                    // Deleted first because File.Copy below, called without the overwrite flag,
                    // throws if the target already exists.
                    File.Delete(FinalFile);
                }

                if (File.Exists(ZipFile))
                {
                    // A zip left from an earlier run is removed because CreateFromDirectory throws
                    // when the destination file already exists.
                    File.Delete(ZipFile);
                }

                // Entries are stored relative to cid_creator, so the archive holds settings.ini
                // and map.map at its root without a folder entry for cid_creator itself.
                System.IO.Compression.ZipFile.CreateFromDirectory(cidFileDirectory, ZipFile);

                // The zip is copied to the .cid name, so the .cid's content is the zip byte for
                // byte and only the extension differs.
                File.Copy(ZipFile, FinalFile);

                // The intermediate zip and the working folder are removed so that only the .cid
                // remains in MindMapCreationDirectory.
                if (File.Exists(ZipFile))
                {
                    File.Delete(ZipFile);
                }                

                if (Directory.Exists(cidFileDirectory))
                {
                    Directory.Delete(cidFileDirectory, true);
                }

                // Success is judged by whether the final file exists, not merely by the steps
                // above having run.
                if(File.Exists(FinalFile))
                {
                    return FinalFile;
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                // Any exception, whether from the dialog, disk access or null input, is turned
                // into the empty-string failure result.
                return "";
            }
        }

        #endregion

        #region MS Mindview
        /// <summary>
        /// Builds the XML for CreateMindViewfile: one root branch holding the center text, with one
        /// sub-branch per child. Ids count up from 1 for the center, so 3 children get Ids 2, 3 and
        /// 4. The texts are inserted unescaped and must already be free of &amp;, &lt; and &gt;. An
        /// empty list yields an empty SubBranches element, and a null list throws.
        /// </summary>
        public List<string> GetMVLines(string centerNodeContent, List<string> childNodes)
        {
            List<string> mvLines = new List<string>();

            int idCounter = 1;

            // The declaration states UTF-8, which matches the default encoding of
            // File.WriteAllLines used by CreateMindViewfile.
            mvLines.Add("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            mvLines.Add("<mwmv:MindView xmlns:mwmv=\"http://schema.matchware.com/mindview\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://schema.matchware.com/mindview http://schema.matchware.com/mindview\" WordWrapText=\"1\" HorizontalGap=\"20\" MinimumBranchLength=\"100\" Time=\"ProjectManagement\">");
            mvLines.Add("<mwmv:Roots>");
            // Root branch colours and font are fixed; only the text varies.
            mvLines.Add($"<mwmv:Branch Id=\"{idCounter}\" Color=\"4280690214\" BackgroundColor=\"#262626\" LineColor=\"#939AA4\" PercentComplete=\"0\">");
            mvLines.Add($"<mwmv:BranchText Color=\"#FFFFFF\" Font=\"Arial,18,1\">{centerNodeContent}</mwmv:BranchText>");
            mvLines.Add("<mwmv:SubBranches>");

            foreach (string childNode in childNodes)
            {
                // Incremented before use, so the first child is Id 2 and Id 1 stays with the root.
                idCounter++;
                mvLines.Add($"<mwmv:Branch Id=\"{idCounter}\" Color=\"4289049533\" BackgroundColor=\"#E2E8EF\" LineColor=\"#939AA4\" PercentComplete=\"0\">");
                // Each child branch is closed right away, so every child is a leaf directly under
                // the root.
                mvLines.Add($"<mwmv:BranchText Font=\"Arial, 14, 1\">{childNode}</mwmv:BranchText>");
                mvLines.Add("</mwmv:Branch>");
            }

            // These closing tags mirror the openings above in reverse order and must stay balanced
            // with them for the XML to parse.
            mvLines.Add("</mwmv:SubBranches>");
            mvLines.Add("</mwmv:Branch>");
            mvLines.Add("</mwmv:Roots>");
            mvLines.Add("</mwmv:MindView>");

            return mvLines;
        }

        /// <summary>
        /// Writes the map as an .xml file named after the cleaned center title, directly in
        /// MindMapCreationDirectory and without a working folder. Returns the path, "Cancel" if the
        /// user cancels a name clash, or an empty string on empty input or any exception.
        /// </summary>
        public string CreateMindViewfile(string centerNode, List<string> childNodes)
        {
            try
            {
                // Same early exit as the other exporters: it returns at once only when an empty
                // center comes with a null or empty list.
                if(string.IsNullOrEmpty(centerNode) && (childNodes == null || childNodes.Count == 0))
                {
                    return "";
                }

                // Sanitized first because GetMVLines inserts the text unescaped and escapetitle
                // builds the file name from it. A null center throws and returns an empty string
                // via the catch.
                centerNode = ConvertToValidXml(centerNode);

                List<string> sanitizedChildNodes = new List<string>();

                foreach(string childNode in childNodes)
                {
                    sanitizedChildNodes.Add(ConvertToValidXml(childNode));
                }

                // Example: the center "Plot & Theme" is sanitized to "Plot  Theme", and the file
                // becomes "Plot  Theme.xml".
                string filePath = MindMapCreationDirectory + $"{escapetitle(centerNode, false)}.xml";

                if (File.Exists(filePath))
                {
                    //Ask the user what they would like to do.
                    WritingHelper.Views.ChoiceDialog cD = new WritingHelper.Views.ChoiceDialog("A file with this name already exists", $"A visual map with the name \"{escapetitle(centerNode, false)}\" already exists.\nDo you want to overwrite it?", new List<string>() { "Replace", "Create New", "Cancel" });
                    // The user's choice is read from cD.DialogResult after ShowDialog returns.
                    cD.ShowDialog();

                    // Without a default case, any other result falls through and overwrites the
                    // file as Replace would.
                    switch (cD.DialogResult)
                    {
                        case "Replace":
                            //Keep the file name, as it is.  We're just going to overwrite.
                            break;

                        case "Create New":
                            //Rename the file so that we don't overwrite.
                            filePath = MindMapCreationDirectory + $"{escapetitle(centerNode, true)}.xml";
                            break;

                        case "Cancel":
                            // Nothing has been written yet at this point, so there is nothing to
                            // remove before returning.
                            return "Cancel";
                    }
                }

                // Clears the old file when Replace was chosen or when the clash check fell
                // through.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                List<string> mvXmlLines = GetMVLines(centerNode, sanitizedChildNodes);

                // On a first export the folder may not exist yet; the File.Exists checks above
                // simply return false in that case, so no dialog appears.
                if (!Directory.Exists(MindMapCreationDirectory))
                {
                    Directory.CreateDirectory(MindMapCreationDirectory);
                }

                // Written as UTF-8 without a byte order mark, the default of File.WriteAllLines.
                File.WriteAllLines(filePath, mvXmlLines.ToArray());

                if (File.Exists(filePath))
                {
                    // Success is judged by the file being present after the write.
                    return filePath;
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                // Any exception becomes the empty-string failure result.
                return "";
            }
        }
        #endregion

        #region Inspiration
        /// <summary>
        /// Estimates how far a title wraps in a node of the given width, with the first two lines
        /// subtracted. charsPerLine is nodeWidth / 9.6667, rounded: 15 for the 145 width and 36 for
        /// the 350 cap that calculateNodeWidth produces. A title whose longest word exceeds
        /// charsPerLine is measured by that word's length; otherwise the characters are weighted
        /// with the table below. Returns 0 for empty input, a non-positive width, or an estimate
        /// under 2.
        /// </summary>
        private int getExtraLineCount(string input, int nodeWidth)
        {
            int extraLines = 0;

            //Work out how many lines the text in the node will be.

            if (!string.IsNullOrEmpty(input) && nodeWidth > 0)
            {
                //Number 9.7 = an averge of how many characters will fit on 35 pixels of a line for Inspiration (odd, eh?)
                int charsPerLine = (int)Math.Round(((double)nodeWidth / 9.666666666666668d), 0);

                //Want to work out how many lines the text + , + # will
                //be.  First we'll work out the text.  Count the minimal lines.

                List<(char letter, int letterPerLine, double letterValue)> letterValuesPerLine = new List<(char letter, int letterPerLine, double letterValue)>()
                    {
                    (' ', 30, 0d),
                    ('a', 15, 1.000d),
                    ('b', 13, 1.000d),
                    ('c', 17, 0.000d),
                    ('d', 13, 1.000d),
                    ('e', 14, 1.000d),
                    ('f', 24, 0d),
                    ('g', 15, 1.000d),
                    ('h', 13, 1.000d),
                    ('i', 33, 0d),
                    ('j', 33, 0d),
                    ('k', 15, 1.000d),
                    ('l', 33, 0d),
                    ('m', 9, 1.000d),
                    ('n', 13, 1.000d),
                    ('o', 13, 1.000d),
                    ('p', 13, 1.000d),
                    ('q', 13, 1.000d),
                    ('r', 20, 0d),
                    ('s', 17, 0d),
                    ('t', 23, 0d),
                    ('u', 13, 1.000d),
                    ('v', 16, 0d),
                    ('w', 10, 1.000d),
                    ('x', 15, 1.000d),
                    ('y', 16, 0d),
                    ('z', 17, 0d),
                    ('A', 13, 1.000d),
                    ('B', 12, 1.000d),
                    ('C', 13, 1.000d),
                    ('D', 11, 1.000d),
                    ('E', 15, 1.000d),
                    ('F', 16, 0d),
                    ('G', 11, 1.000d),
                    ('H', 11, 1.000d),
                    ('I', 30, 0d),
                    ('J', 31, 0d),
                    ('K', 13, 1.000d),
                    ('L', 16, 0d),
                    ('M', 9, 1.000d),
                    ('N', 11, 1.000d),
                    ('O', 10, 1.000d),
                    ('P', 13, 1.000d),
                    ('Q', 10, 1.000d),
                    ('R', 13, 1.000d),
                    ('S', 15, 1.000d),
                    ('T', 15, 1.000d),
                    ('U', 11, 1.000d),
                    ('V', 14, 1.000d),
                    ('W', 9, 1.000d),
                    ('X', 14, 1.000d),
                    ('Y', 14, 1.000d),
                    ('Z', 14, 1.000d),
                    ('.', 31, 0d),
                    (',', 34, 0d),
                    ('\'', 37, 0d),
                    ('\"', 20, 0d),
                    ('!', 31, 0d),
                    ('?', 19, 0d),
                    (':', 31, 0d),
                    ('-', 26, 0d),
                    ('_', 18, 0d),
                    ('@', 9, 1.000d),
                    (';', 31, 0d),
                    ('£', 14, 1.000d),
                    ('$', 14, 1.000d),
                    ('%', 10, 1.000d),
                    ('&', 11, 1.000d),
                    ('(', 28, 0d),
                    (')', 28, 0d),
                    ('[', 25, 0d),
                    (']', 25, 0d),
                    ('~', 14, 1.000d),
                    ('#', 12, 1.000d),
                    ('<', 14, 1.000d),
                    ('>', 14, 1.000d),
                    ('+', 14, 1.000d),
                    ('0', 14, 1.000d),
                    ('1', 14, 1.000d),
                    ('2', 14, 1.000d),
                    ('3', 14, 1.000d),
                    ('4', 14, 1.000d),
                    ('5', 14, 1.000d),
                    ('6', 14, 1.000d),
                    ('7', 14, 1.000d),
                    ('8', 14, 1.000d),
                    ('9', 14, 1.000d)
                    };

                // Weighted length of the text: each character adds the third value of its table
                // entry, which is 1 or 0, and characters missing from the table add 1. For
                // example, "Tilt" scores 1, because T adds 1 while i, l and t add 0.
                double lineTotalVal = 0;

                foreach (char letter in input)
                {
                    var found = false;

                    // A linear scan that stops at the first entry whose character matches.
                    // Matching is case-sensitive, so 'a' and 'A' are separate entries.
                    foreach ((char letter, int, double theValue) lChar in letterValuesPerLine)
                    {
                        if (lChar.letter == letter)
                        {
                            lineTotalVal += lChar.theValue;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // Characters absent from the table, such as accented letters or tabs,
                        // count as 1.
                        lineTotalVal += 1;
                    }
                }

                // Split always returns at least one part, so First cannot fail. Text made only of
                // spaces gives a longest word of 0 and takes the weighted branch.
                var longestWord = input.Split(' ').OrderByDescending(n => n.Length).First().Length;

                // When the longest word exceeds a line, the estimate becomes length over word
                // length, plus 1. That division is done on integers before the cast: 40 characters
                // with a 20-character longest word give 2 + 1 = 3, which is reduced to 1 below.
                if(longestWord > charsPerLine)
                {
                    //Then the longestWord is longer than the charsPerLine.  Do a different calculation.

                    extraLines = (int)Math.Round((double)(input.Length / longestWord), 0, MidpointRounding.AwayFromZero) + 1;
                }
                else
                {
                    // Weighted length divided by about 0.5333 of a line. With charsPerLine 15 the
                    // divisor is round(8.0) = 8, so a score of 20 gives 2.5, which rounds away
                    // from zero to 3.
                    extraLines = (int)Math.Round((double)lineTotalVal / (int)Math.Round((double)(0.5333333333 * charsPerLine), 0), 0, MidpointRounding.AwayFromZero);
                }

                // The first two estimated lines are not counted: 3 becomes 1, while 0 or 1 becomes
                // 0.
                if (extraLines < 2)
                {
                    extraLines = 0;
                }
                else
                {
                    extraLines = extraLines - 2;
                }
            }

            return extraLines;
        }

        /// <summary>
        /// Node width for a title: 0 when empty, 145 for up to 50 characters, then 2 more per extra
        /// character, capped at 350. An 80-character title gives 145 + 30*2 = 205, and the cap is
        /// reached at 153 characters.
        /// </summary>
        private int calculateNodeWidth(string nodeContent)
        {
            if(string.IsNullOrEmpty(nodeContent))
            {
                return 0;
            }
            else
            {
                if(nodeContent.Length > 50)
                {
                    var theWidth = 145 + ((nodeContent.Length - 50) * 2);

                    if(theWidth > 350)
                    {
                        return 350;
                    }
                    else
                    {
                        return theWidth;
                    }
                }
                else
                {
                    return 145;
                }
            }
        }

        /// <summary>
        /// Builds the document.xml lines for WriteInspirationfile. Symbol sy0 is the center and sy1
        /// to syN are the children in order, chained by pid and nid, followed by one link per child
        /// from sy0. Children stand in one column to the right of the center, centred on its y and
        /// pushed down by earlier children's extra wrapped lines. The XML is emitted as fragments
        /// that each close one element and open the next, so the order of appends must be kept.
        /// </summary>
        private List<string> getInspLines(string centerNodeContent, List<string> childNodes)
        {
            List<string> inspLines = new List<string>();

            var centerNodeWidth = calculateNodeWidth(centerNodeContent);

            // With no children, a single-symbol document is returned at fixed coordinates, with
            // nid null and an empty links list.
            if (childNodes.Count == 0)
            {
                inspLines.Add("<doc cv=\"dia\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"http://webspiration.inspiration.com/webDoc15.xsd\" version=\"1.1\" minVersion=\"1.1\" isf=\"1\" ne=\"1\">");
                inspLines.Add("<dia po=\"1\" dssn=\"0\" dslt=\"1\" dsfc=\"13303293\" dslc=\"5526612\" dlah=\"5\" dllc=\"5526612\" dllt=\"1\" dlst=\"1\" sp=\"1\" dsw=\"83\" dsh=\"43\" dlad=\"2\" scx=\"16008\" scy=\"15166\"/><out pf=\"1\" spf=\"1\" smi=\"0\" pht=\"1\" phn=\"1\" zl=\"1\"/><sytops>");
                inspLines.Add($"<syt name=\"st0\" sts=\"1\" sv=\"1\" otsr=\"1 -1\" hn=\"0\" ntsr=\"1 -1\" uot=\"\" unt=\"\">");
                // Titles go into CDATA sections. ConvertToValidXml removed every '>', so a title
                // cannot contain the "]]>" sequence that would end a section early.
                inspLines.Add($"<sym name=\"sy0\" sn=\"0\" osn=\"0\" cg=\"\" h=\"66\" w=\"{centerNodeWidth}\" x=\"7920\" y=\"7548\" lt=\"1\" lc=\"5526612\" fc=\"13303293\" ag=\"0\" pid=\"null\" nid=\"null\" snv=\"0\"/><top cg=\"\" name=\"tp0\" il=\"1\" tnv=\"0\"/><ot><![CDATA[{centerNodeContent}]]></ot><nt/></syt></sytops><lnks/><sel x=\"16243\" y=\"15177\"/><ss name=\"ss\" nid=\"2\">");
                inspLines.Add("<st c=\"0\" b=\"0\" f=\"ArialMT\" i=\"0\" s=\"12\" u=\"0\" a=\"1\" name=\"0\"/><st c=\"0\" b=\"0\" f=\"Arial\" i=\"0\" s=\"12\" u=\"0\" a=\"1\" name=\"1\"/></ss></doc>");

                return inspLines;
            }

            // The center's x grows with its own width. For width 145, x is 8228 and the child
            // column starts at 8228 + 145 + 36 = 8409, the same x that is later stored for every
            // link.
            var initialX = 8083 + centerNodeWidth;
            var initialY = 7855;

            //Calculate x and y coordinates for the child nodes.
            //Get the width of the child node.
            //The space between the nodes is 36.

            var preX = initialX + (centerNodeWidth + 36);

            // Extra wrapped lines of the center title, used to shift the children's column down by
            // 15 per line.
            var tLineCount = getExtraLineCount(centerNodeContent, centerNodeWidth);

            var longestWordLength = 0;

            // Guarded because Split on null would throw; for an empty center the longest word
            // stays 0.
            if (!string.IsNullOrEmpty(centerNodeContent))
            {
                longestWordLength = centerNodeContent.Split(' ').OrderByDescending(n => n.Length).First().Length;
            }

            // The column moves right by 5 for each character beyond 15 in the center's longest
            // word: a 20-character word adds 25.
            if (longestWordLength > 15)
            {
                preX = preX + ((longestWordLength - 15) * 5);
            }

            // The header and diagram settings are fixed text and do not depend on the child count.
            inspLines.Add("<doc cv=\"dia\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"http://webspiration.inspiration.com/webDoc15.xsd\" version=\"1.1\" minVersion=\"1.1\" isf=\"1\" ne=\"7\">");
            inspLines.Add($"<dia po=\"1\" dssn=\"0\" dslt=\"1\" dsfc=\"13303293\" dslc=\"5526612\" dlah=\"5\" dllc=\"5526612\" dllt=\"1\" dlst=\"1\" sp=\"1\" dsw=\"83\" dsh=\"43\" dlad=\"2\" scx=\"8311\" scy=\"7889\"/><out pf=\"1\" spf=\"1\" smi=\"0\" pht=\"1\" phn=\"1\" zl=\"1\"/><sytops>");

            inspLines.Add($"<syt name=\"st0\" sts=\"1\" sv=\"1\" otsr=\"1 -1\" hn=\"0\" ntsr=\"1 -1\" uot=\"\" unt=\"\">");
            // The center symbol points forward to sy1, and this fragment also opens st1, the
            // container that the first child's fragment fills and closes.
            inspLines.Add($"<sym name=\"sy0\" sn=\"0\" osn=\"0\" cg=\"\" h=\"65\" w=\"{centerNodeWidth}\" x=\"{initialX}\" y=\"{initialY}\" lt=\"1\" lc=\"5526612\" fc=\"13303293\" ag=\"0\" pid=\"null\" nid=\"sy1\" snv=\"0\"/><top cg=\"\" name=\"tp0\" il=\"1\" tnv=\"0\"/><ot><![CDATA[{centerNodeContent}]]></ot><nt/></syt><syt name=\"st1\" sts=\"1\" sv=\"1\" otsr=\"1 -1\" hn=\"0\" ntsr=\"1 -1\" uot=\"\" unt=\"\">");


            // Numbers the child symbols from 1. After the child loop it equals n + 1 and goes on
            // to number the links, so the links are named lk{n+1} to lk{2n}.
            int lineCounter = 1;

            // The column is centred on the center's y and shifted down 15 for each extra wrapped
            // line of the center title.
            double placeY = initialY + (tLineCount * 15);

            if (childNodes.Count > 0)
            {
                if (childNodes.Count % 2 == 0)
                {
                    // Even count: children are 75 apart and the middle falls between two of them.
                    // For 2 children and no extra center lines: 7855 - (75 - 37.5) = 7817.5,
                    // giving 7817.5 and 7892.5, whose middle is 7855.
                    placeY -= ((childNodes.Count / 2) * 75) - 37.5;
                }
                else
                {
                    // Odd count: the middle child sits at the center's y. For 3 children: 7855 -
                    // 75 = 7780, giving 7780, 7855 and 7930 when no child wraps.
                    placeY -= ((childNodes.Count - 1) / 2) * 75;
                }
            }

            // Running vertical offset: each child adds 75 plus 35 per extra wrapped line, so tall
            // children push later ones down and the column is then no longer exactly centred.
            var lineheights = 0;

            var childNodeCount = 1;

            // Records each child's final y in order, so the link loop can look up child k by its
            // index.
            List<(double x, double y)> LinkXY = new List<(double x, double y)>();

            foreach (string childNodeTitle in childNodes)
            {
                var childNodeWidth = calculateNodeWidth(childNodeTitle);

                var extralinecount = 0;

                // Compares the longest word with the number of characters that fit in this child's
                // width (15 for width 145). An 18-character word in a 145-wide child moves this
                // child 145 to the right.
                if (childNodeTitle.Split(' ').OrderByDescending(n => n.Length).First().Length > Math.Round((double)(childNodeWidth / 9.666666666666668d), 0))
                {
                    extralinecount = childNodeWidth;
                    preX += extralinecount;
                }

                // Next symbol in the chain; the last child overrides it with null.
                var nid = $"sy{lineCounter + 1}";

                // Last child: besides its symbol, this fragment closes syt and sytops and opens
                // lnks, so the link loop must follow directly.
                if (childNodeCount == childNodes.Count)
                {
                    nid = "null";
                    inspLines.Add($"<sym name=\"sy{lineCounter}\" sn=\"0\" osn=\"0\" cg=\"\" h=\"65\" w=\"{childNodeWidth}\" x=\"{preX}\" y=\"{placeY + lineheights}\" lt=\"1\" lc=\"5526612\" fc=\"13303293\" ag=\"0\" pid=\"sy{lineCounter - 1}\" nid=\"{nid}\" snv=\"0\"/><top cg=\"\" name=\"tp{lineCounter}\" il=\"2\" tnv=\"0\"/><ot><![CDATA[{childNodeTitle}]]></ot><nt/></syt></sytops><lnks>");
                }
                else
                {
                    // Every other child closes its own syt and opens st{k+1} for the next child,
                    // mirroring how the center's fragment opened st1.
                    inspLines.Add($"<sym name=\"sy{lineCounter}\" sn=\"0\" osn=\"0\" cg=\"\" h=\"65\" w=\"{childNodeWidth}\" x=\"{preX}\" y=\"{placeY + lineheights}\" lt=\"1\" lc=\"5526612\" fc=\"13303293\" ag=\"0\" pid=\"sy{lineCounter - 1}\" nid=\"{nid}\" snv=\"0\"/><top cg=\"\" name=\"tp{lineCounter}\" il=\"2\" tnv=\"0\"/><ot><![CDATA[{childNodeTitle}]]></ot><nt/></syt><syt name=\"st{lineCounter + 1}\" sts=\"1\" sv=\"1\" otsr=\"1 -1\" hn=\"0\" ntsr=\"1 -1\" uot=\"\" unt=\"\">");
                }

                // Undoes the per-child shift so the next child starts from the common column x.
                preX -= extralinecount;
                // Only y varies between entries; x is always the fixed 8409.
                LinkXY.Add((8409, placeY + lineheights));
                lineCounter++;
                // A child with one extra line makes the next child sit 75 + 35 = 110 lower instead
                // of 75.
                lineheights += 75 + (getExtraLineCount(childNodeTitle, childNodeWidth) * 35);
                childNodeCount++;
            }

            // Reused as a zero-based index into LinkXY and to name the target symbol sy{index +
            // 1}.
            childNodeCount = 0;

            foreach (string childNodeTitle in childNodes)
            {
                if (childNodeCount == 0)
                {
                    // The first link opens its lnk element without closing a previous one. cy2 is
                    // the child's y plus 33, about half the symbol height of 65.
                    inspLines.Add($"<lnk name=\"lk{lineCounter}\" lc=\"5526612\" lt=\"1\" ah=\"5\" st=\"2\" tbs=\"3\" tbn=\"1\" tbd=\"2\" npt=\"2\" cx1=\"0\" cy1=\"0\" cx2=\"8391\" cy2=\"{LinkXY[childNodeCount].y + 33}\" cx3=\"0\" cy3=\"0\" cx4=\"0\" cy4=\"0\" ad=\"2\" sid=\"sy0\" lsh=\"3\" iid=\"sy{childNodeCount + 1}\" lih=\"1\" h=\"75\" w=\"36\" x=\"8373\" y=\"7888\" otsr=\"1 -1\" uot=\"\" ds=\"0\">");
                }
                else
                {
                    // Each later link first closes the previous lnk with an empty ot and then
                    // opens its own; the final one is closed after the loop.
                    inspLines.Add($"<ot/></lnk><lnk name=\"lk{lineCounter}\" lc=\"5526612\" lt=\"1\" ah=\"5\" st=\"2\" tbs=\"3\" tbn=\"1\" tbd=\"2\" npt=\"2\" cx1=\"0\" cy1=\"0\" cx2=\"8391\" cy2=\"{LinkXY[childNodeCount].y + 33}\" cx3=\"0\" cy3=\"0\" cx4=\"0\" cy4=\"0\" ad=\"2\" sid=\"sy0\" lsh=\"3\" iid=\"sy{childNodeCount + 1}\" lih=\"1\" h=\"75\" w=\"36\" x=\"8373\" y=\"7888\" otsr=\"1 -1\" uot=\"\" ds=\"0\">");
                }

                // Link names continue from where the child numbering stopped.
                lineCounter++;
                childNodeCount += 1;
            }

            // Closes the last open link and the links list. With no children this line is never
            // reached, because of the early return.
            inspLines.Add("<ot/></lnk></lnks><sel x=\"7849\" y=\"7798\"/><ss name=\"ss\" nid=\"2\">");
            inspLines.Add("<st c=\"0\" b=\"0\" f=\"ArialMT\" i=\"0\" s=\"12\" u=\"0\" a=\"1\" name=\"0\"/><st c=\"0\" b=\"0\" f=\"Arial\" i=\"0\" s=\"12\" u=\"0\" a=\"1\" name=\"1\"/></ss></doc>");

            return inspLines;
        }

        /// <summary>
        /// Packs one file into the .inspmaps layout. The file starts with a 100-byte zero-padded
        /// magic string and two flag bytes. A Deflate-compressed block follows, holding a 100-byte
        /// version field, a 255-byte file name field, a one-byte type, an 8-byte length and the
        /// file's bytes. Returns true once written, and false on missing input, empty paths or any
        /// exception.
        /// </summary>
        private bool PackageInspirationFile(string inputFile, string outputFile)
        {
            try
            {
                // File.Exists returns false for a null or empty path, so a null inputFile fails
                // here without throwing.
                if (!File.Exists(inputFile) || string.IsNullOrEmpty(inputFile) || string.IsNullOrEmpty(outputFile))
                {
                    return false;
                }

                // Written right after the magic field and before the compressed data.
                byte[] FLAGS = { 0x78, 0x9C };

                // The uncompressed payload is assembled in memory first, so it can be compressed
                // in one pass once every part is in place.
                using (var ms = new MemoryStream())
                {
                    //we need to add the clear file stream into a memory stream to later compress it

                    using (var fs = File.OpenWrite(outputFile))
                    {
                        ///////////////////////////////////////
                        //START THE .insp FILE STRUCTURE
                        ///////////////////////////////////////
                        string magicValue = "InspirationDiagramsArchive_1.0";
                        // The 30-byte string is followed by 70 zero bytes to fill the fixed
                        // 100-byte field.
                        byte[] magicValueByteArray = Encoding.UTF8.GetBytes(magicValue);
                        //the size is the max size of the bytearray, if the string array is smaller than it just fill the gaps with 0s
                        byte[] fill = new byte[100 - magicValueByteArray.Length];
                        for (int i = 0; i < fill.Length; i++)
                            fill[i] = 0x00;
                        // The field is the string bytes followed by the zero fill, 100 bytes in
                        // total.
                        byte[] magicValueArray = new byte[magicValueByteArray.Length + fill.Length];
                        magicValueByteArray.CopyTo(magicValueArray, 0);
                        fill.CopyTo(magicValueArray, magicValueByteArray.Length);

                        //write the value and add the custom value to make it 100bytes long
                        fs.Write(magicValueArray, 0, magicValueArray.Length);

                        //the flags of compression
                        fs.Write(FLAGS, 0, FLAGS.Length);
                        //////////////////////////////////////
                        ///END THE .insp FILE STRUCTURE
                        //////////////////////////////////////

                        //////////////////////////////////////
                        ///START THE COMPRESSED FILE STRUCTURE
                        //////////////////////////////////////
                        //the version will be ignored
                        string version = "1.0";
                        // The 3 bytes of "1.0" plus 97 zero bytes make the 100-byte version field,
                        // the first thing inside the compressed block.
                        byte[] versionByteArray = Encoding.UTF8.GetBytes(version);
                        //add the clear custom value
                        fill = new byte[100 - versionByteArray.Length];
                        for (int i = 0; i < fill.Length; i++)
                            fill[i] = 0x00;
                        //add the clear version to the memory stream
                        byte[] versionArray = new byte[versionByteArray.Length + fill.Length];
                        versionByteArray.CopyTo(versionArray, 0);
                        fill.CopyTo(versionArray, versionByteArray.Length);
                        // Goes into the memory stream, so it is compressed along with the rest.
                        ms.Write(versionArray, 0, versionArray.Length);

                        //filename
                        byte[] filename = Encoding.UTF8.GetBytes(Path.GetFileName(inputFile));
                        //+clear value
                        fill = new byte[255 - filename.Length];
                        for (int i = 0; i < fill.Length; i++)
                            fill[i] = 0x00;

                        //setting length file 
                        FileInfo theFile = new FileInfo(inputFile);

                        //the type of the file, is ignored in the app, r == resource
                        byte[] type = Encoding.UTF8.GetBytes("r");
                        //getting the length as a byteArray
                        byte[] lengthByteArray = BitConverter.GetBytes(theFile.Length);
                        //add everything into a byte array
                        byte[] fileAsArray = new byte[filename.Length + fill.Length + type.Length + lengthByteArray.Length];
                        // File record: the UTF-8 name padded to 255 bytes, then the type byte and
                        // the length, 264 bytes in all. For "document.xml" the name is 12 bytes
                        // plus 243 zeros. A name over 255 bytes makes the fill size negative,
                        // which throws and ends in a false result.
                        filename.CopyTo(fileAsArray, 0);
                        fill.CopyTo(fileAsArray, filename.Length);
                        type.CopyTo(fileAsArray, filename.Length + fill.Length);
                        // The length is the input's size from FileInfo, written as 8 bytes in the
                        // machine's byte order (little-endian on x86 and x64).
                        lengthByteArray.CopyTo(fileAsArray, filename.Length + fill.Length + type.Length);
                        //write the file information into the memory stream
                        ms.Write(fileAsArray, 0, fileAsArray.Length);

                        //get the file bytes as array
                        byte[] lines = File.ReadAllBytes(inputFile);
                        //write them into the memory stream
                        ms.Write(lines, 0, lines.Length);

                        //now compress the file and write it into the file
                        using (DeflateStream compressor = new DeflateStream(fs, CompressionMode.Compress))
                        {
                            // Writing left the position at the end of the stream; without
                            // rewinding, CopyTo would copy nothing.
                            ms.Position = 0;
                            // Disposing the compressor at the end of this block flushes the final
                            // compressed data into the output file.
                            ms.CopyTo(compressor);
                        }
                        ///////////////////////////////////////////
                        ///END THE COMPRESSED FILE STRUCTURE
                        ///END THE FILE STRUCTURE
                        ///////////////////////////////////////////
                    }
                }
                // Reached only after every write has completed.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the user where to save through a save dialog, then hands the sanitized texts and
        /// the chosen path to WriteInspirationfile. Returns that method's result, "Cancel" if the
        /// dialog is dismissed, or an empty string on empty input or an exception.
        /// </summary>
        public string CreateInspirationfile(string centerNode, List<string> childNodes)
        {
            try
            {
                // Same early exit as the other exporters.
                if (string.IsNullOrEmpty(centerNode) && (childNodes == null || childNodes.Count == 0))
                {
                    return "";
                }

                // Sanitized first because the texts are later placed in CDATA and used for the
                // suggested name; a null center throws and is caught.
                centerNode = ConvertToValidXml(centerNode);

                List<string> sanitizedChildNodes = new List<string>();

                foreach (string childNode in childNodes)
                {
                    sanitizedChildNodes.Add(ConvertToValidXml(childNode));
                }

                string filePath = MindMapCreationDirectory + $"{escapetitle(centerNode, false)}.inspmaps";

                var SaveFileDialog = new Microsoft.Win32.SaveFileDialog();
                // The cleaned title is only a suggestion; the user may pick any name and folder.
                SaveFileDialog.FileName = escapetitle(centerNode, false);
                SaveFileDialog.DefaultExt = ".inspmaps";
                // The dialog opens in the user's Documents folder, not in
                // MindMapCreationDirectory.
                SaveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                // The {0} placeholder appears twice, so both the filter label and the pattern show
                // *.inspmaps.
                SaveFileDialog.Filter = string.Format("Inspiration Maps document (*{0})|*{0}", ".inspmaps");

                // ShowDialog returns a nullable bool. Only true continues; false or null returns
                // "Cancel".
                if(SaveFileDialog.ShowDialog() == true)
                {
                    filePath = SaveFileDialog.FileName;
                }
                else
                {
                    return "Cancel";
                }

                // There is no clash prompt here: the chosen path is passed on, and any existing
                // file at that path is deleted by WriteInspirationfile.
                return WriteInspirationfile(centerNode, sanitizedChildNodes, filePath);
            }
            catch
            {
                // Any exception becomes the empty-string failure result.
                return "";
            }
        }

        /// <summary>
        /// Writes the map, from the center node and child nodes already made valid XML, into the
        /// Inspiration file at filePath. Returns filePath, or "" on any failure.
        /// </summary>
        public string WriteInspirationfile(string centerNode, List<string> sanitizedChildNodes, string filePath)
        {
            try
            {
                // Working folder for document.xml, recreated empty on every call.
                string InspFileDirectory = MindMapCreationDirectory + $"insp_creator\\";

                if (Directory.Exists(InspFileDirectory))
                {
                    Directory.Delete(InspFileDirectory, true);
                }

                // Also creates MindMapCreationDirectory if it is missing.
                Directory.CreateDirectory(InspFileDirectory);

                string DocFile = InspFileDirectory + $"document.xml";

                if (File.Exists(DocFile))
                {
                    File.Delete(DocFile);
                }

                // Texts must already be sanitized. getInspLines throws on a null list, which the
                // catch turns into an empty string.
                List<string> docXmlLines = getInspLines(centerNode, sanitizedChildNodes);

                // document.xml is also the name stored inside the package, since
                // PackageInspirationFile records the input's file name.
                File.WriteAllLines(DocFile, docXmlLines.ToArray());

                // Needed because PackageInspirationFile opens the target with File.OpenWrite,
                // which does not truncate. A longer old file would otherwise keep its tail after
                // the new bytes.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                
                // Success is judged below by whether the file exists afterwards.
                PackageInspirationFile(DocFile, filePath);

                // Returns the path when the package file is present, and an empty string
                // otherwise.
                if (File.Exists(filePath))
                {
                    return filePath;
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }
        #endregion

        #region Structure Mapper

        /// <summary>
        /// Hand-built JSON: node 0 is the document title with the child ids 1..N, and each child
        /// lists 0 as its parent. Titles are JSON-escaped before they are inserted.
        /// </summary>
        public string CreateStructureMapperMap(List<string> nodes)
        {
            // The string is built by concatenation, and every title goes through EscapeJson so
            // that quotes, backslashes and control characters cannot break the JSON.
            string xmindJSON = "";

            string DocTitle = "";
            // The document title is the project's short title when set, and its full title
            // otherwise; a null full title becomes an empty string in EscapeJson.
            if (!string.IsNullOrEmpty(WritingHelper.Models.Globals.ProjectData.ProjectShortTitle))
            {
                DocTitle = WritingHelper.Models.Globals.ProjectData.ProjectShortTitle;
            }
            else
            {
                DocTitle = WritingHelper.Models.Globals.ProjectData.ProjectTitle;
            }

            int currentNodeId = 0;

            // The same title is used both for docTitle and for node 0's title.
            xmindJSON = xmindJSON + "{\"docTitle\":\"" + EscapeJson(DocTitle) + "\",\"nodes\":{";

            // Node 0 is the root, with a darker colour and font size 20, against 17 for the
            // children.
            xmindJSON = xmindJSON + "\"" + currentNodeId + "\":{\"title\":\"" + EscapeJson(DocTitle) + "\",\"titleImage\":\"\",\"audio\":[],\"colour\":\"#172b4d\",\"sourceTitle\":null,\"sourcePath\":null,\"sourceCaptureDate\":null,\"font\":{\"name\":\"Open Sans, sans-serif\",\"size\":20,\"bold\":false,\"italic\":false,\"underline\":false},";

            // The root's child id list: for 3 nodes it becomes [1,2,3].
            xmindJSON += "\"cIds\":[";

            // Each entry in nodes yields one id. nodes must not be null: there is no catch here,
            // so a null list throws to the caller.
            foreach (string node in nodes)
            {
                currentNodeId++;
                xmindJSON += currentNodeId.ToString();

                // The running id decides whether this is the last entry, so duplicate titles
                // do not affect the separators.
                if (currentNodeId < nodes.Count)
                {
                    xmindJSON += ",";
                }
            }

            // The root has no parents, so pIds is empty; the trailing comma separates it from the
            // first child entry.
            xmindJSON += "],\"pIds\":[]},";

            // Child ids restart at 1 and must match the ids just listed in cIds.
            currentNodeId = 1;

            foreach (string node in nodes)
            {
                // Each child is a leaf with 0 as its only parent.
                xmindJSON = xmindJSON + "\"" + currentNodeId.ToString() + "\":{\"title\":\"" + EscapeJson(node) + "\",\"titleImage\":\"\",\"audio\":[],\"colour\":\"#395991\",\"sourceTitle\":null,\"sourcePath\":null,\"sourceCaptureDate\":null,\"font\":{\"name\":\"Open Sans, sans-serif\",\"size\":17,\"bold\":false,\"italic\":false,\"underline\":false},\"cIds\":[],\"pIds\":[0]}";

                // Commas go only between entries: id k gets one while k is below the count.
                if (currentNodeId < nodes.Count)
                {
                    xmindJSON += ",";
                }

                currentNodeId++;
            }

            // The doc section nests the children under key "0": for 2 nodes it is
            // [{"0":[{"1":[]},{"2":[]}]}].
            xmindJSON += "},\"doc\":[{\"0\":[";

            currentNodeId = 1;

            foreach (string node in nodes)
            {
                xmindJSON = xmindJSON + "{\"" + currentNodeId.ToString() + "\":[]}";

                if (currentNodeId < nodes.Count)
                {
                    xmindJSON += ",";
                }

                currentNodeId++;
            }

            // Closes the doc array and the top-level object.
            xmindJSON += "]}]}";

            return xmindJSON;
        }

        private string EscapeJson(string input)
        {
            if (input == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            foreach (char c in input)
            {
                if (c == '\\' || c == '"')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < 0x20)
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
        #endregion

        #region 3rd Party App Open
        /// <summary>
        /// Launches ExecutablePath with FilePath as its argument through a hidden cmd.exe. Returns
        /// true once the cmd process has started, which says nothing about whether the program
        /// opened the file, and false if starting throws.
        /// </summary>
        public bool OpenWithCmd(string FilePath, string ExecutablePath)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            try
            {
                // Hiding command window 
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", "/K " + "\"" + "\"" + ExecutablePath + "\" \"" + FilePath + "\"" + "\"");

                // With ExecutablePath C:\Apps\x.exe and file D:\m.cid, the argument is /K
                // ""C:\Apps\x.exe" "D:\m.cid"". cmd drops the outer pair of quotes and runs the
                // program with the quoted file. Without a file, only the program is run.
                if (string.IsNullOrEmpty(FilePath))
                {
                    startInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", "/K " + "\"\"" + ExecutablePath + "\"");
                }

                // CreateNoWindow takes effect only with UseShellExecute false. /K keeps cmd.exe
                // running after it starts the program, with no window shown.
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;

                // Assigning above mensioned properties to process
                process.StartInfo = startInfo;
                // Starting process
                process.Start();

                return true;
            }
            catch
            {
                // The process is disposed only on failure; the caller learns of the failure
                // through false.
                process.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Opens FilePath with ExecutablePath through the shell. The program receives only the
        /// quoted file name and is started in the file's folder, so it resolves that name relative
        /// to its working directory. Returns true once Start succeeds, and false if it throws.
        /// </summary>
        public bool OpenWith(string FilePath, string ExecutablePath)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();

            try
            {
                // The object initializer runs after the constructor, so FileName ends up as
                // ExecutablePath, replacing the FilePath given to the constructor.
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(FilePath) { Arguments = "\"" + Path.GetFileName(FilePath) + "\"", UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(FilePath), FileName = ExecutablePath, Verb = "OPEN" };
                
                // Assigning above mensioned properties to process
                process.StartInfo = startInfo;
                // Starting process
                process.Start();

                return true;
            }
            catch
            {
                process.Dispose();
                return false;
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Builds a file name from a title: trimmed, cut to 49 characters when the title is 50 or
        /// longer, optionally followed by " - " and a new GUID, with the listed punctuation
        /// removed. Null input throws; the callers pass text that has already been through
        /// ConvertToValidXml.
        /// </summary>
        private string escapetitle(string input, bool WithGuid)
        {
            //Escape characters that can't be used in file names.
            string caseTitle = input.Trim();

            // The length is checked on the untrimmed input: a 60-character title keeps its first
            // 49 characters and is then trimmed.
            if (input.Length >= 50)
            {
                caseTitle = input.Substring(0, 49).Trim();
            }

            string output = "";

            if(WithGuid)
            {
                // The GUID makes the name distinct from the existing one; its hyphens and hex
                // digits are not in the removal list.
                output = $"{caseTitle} - {Guid.NewGuid().ToString()}";
            }
            else
            {
                output = caseTitle;
            }
            
            // Dots are removed too, so the name never carries its own extension; the caller
            // appends .cid, .xml or .inspmaps.
            string[] invalids = new[] { "*", ".", "\"", "/", "\\", "[", "]", ":", ";", "|", ",", "<", ">", "?" };

            foreach (string invalid in invalids)
            {
                output = output.Replace(invalid, "");
            }

            // A final trim removes spaces left at the ends after characters were stripped. The
            // result can be empty, for example for a title of "...".
            return output.Trim();
        }

        /// <summary>
        /// Drops characters rather than escaping them: anything XmlConvert.IsXmlChar rejects, such
        /// as most control characters below 0x20, plus &amp;, &lt; and &gt;. For example, "A &lt; B
        /// &amp; C" becomes "A  B  C". Null input throws, which the callers' catch blocks turn into
        /// an empty result.
        /// </summary>
        private string ConvertToValidXml(string input)
        {
            char[] invalidChars = { '&', '<', '>' };
            var cleanString = new String(input.Where(x => System.Xml.XmlConvert.IsXmlChar(x) && !invalidChars.Contains(x)).ToArray());

            return cleanString;
        }

        #endregion
    }
}
