/*
 * Helpers for TextMeshPro text: finding the link under the mouse, listing where wrapped lines
 * begin, and bending each line of glyphs along a circular arc. TLink bundles a link's identifiers
 * with the GameObject holding it and the Canvas and GraphicRaycaster found on that object. Link
 * lookup comes in two forms: TMP's own link hit test, and a character hit test whose source-text
 * index is resolved by scanning the raw markup for the enclosing link tag. MakeCurveText rebuilds
 * vertex positions from TMP's laid-out glyph quads and pushes them back to each sub-mesh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

[System.Serializable]
public class TLink
{
    public string page;
    public string linkid;
    public string tooltip;
    public GameObject holdergo;
    public GraphicRaycaster raycaster;
    public GameObject go;
    public Canvas canvas;
    public bool fix; // true if link shouldnt move when scroll

    public TLink(string page, string linkid, string tooltip, GameObject holdergo, GameObject go, bool fix)
    {
        this.page = page;
        this.linkid = linkid;
        this.tooltip = tooltip;
        this.holdergo = holdergo;
        // Both components are fetched once, here, and stay null when holdergo is null.
        raycaster = holdergo?.GetComponent<GraphicRaycaster>();
        this.go = go;
        this.fix = fix;
        this.canvas = holdergo?.GetComponent<Canvas>();
    }
}

public class RichText
{
    /// <summary>
    /// Walks text up to index, remembering the most recent link= tag and clearing it at /link, so
    /// the result is the link enclosing that position or an empty string. Characters between &lt;
    /// and &gt; are buffered and the tag is judged when &gt; arrives, so a tag still open at index
    /// is ignored. Nested links are not tracked; a /link clears everything. An index of 0, or one
    /// at or past the text length, returns an empty string.
    /// </summary>
    static string FindRelatedLinkForIndex(string text, int index)
    {
        int n = text.Length;
        bool open = false;
        string buf = "";
        string sublink = "";
        for (int i = 0; i < n && index < n; i++)
        {
            if (i == index)
                break;
            char c = text[i];
            if (c == '<')
            {
                open = true;
                buf = "";
                continue;
            }
            if (c == '>')
            {
                open = false;
                buf = buf.Trim();
                if (String.Sub(buf, 0, 5) == "link=")
                    sublink = String.Sub(buf, 5, 0);
                else if (String.Sub(buf, 0, 5) == "/link")
                    sublink = "";
                continue;
            }
            if (open)
                buf += c.ToString();
        }
        return sublink;
    }

    /// <summary>
    /// Hit-tests single visible characters under the mouse and then resolves the link from the raw
    /// markup, so a link is found from any of its characters; a null or inactive object, or no
    /// character hit, gives an empty string.
    /// </summary>
    public static string GetHoverLinkExtend(TextMeshProUGUI textMesh)
    {
        if (textMesh == null || textMesh.gameObject.activeInHierarchy == false)
            return "";
        var idx = TMP_TextUtilities.FindIntersectingCharacter(textMesh, Input.mousePosition, null, true);
        if (idx == -1)
            return "";
        // characterInfo.index is the character's position in the source text, tags included, which
        // is what FindRelatedLinkForIndex scans.
        var cInf = textMesh.textInfo.characterInfo[idx];
        return FindRelatedLinkForIndex(textMesh.text, cInf.index);
    }

    /// <summary>
    /// Uses TMP's own link hit test and returns that link's ID, with the same empty-string results
    /// as GetHoverLinkExtend.
    /// </summary>
    public static string GetHoverLink(TextMeshProUGUI textMesh)
    {
        if (textMesh == null || textMesh.gameObject.activeInHierarchy == false)
            return "";
        var idx = TMP_TextUtilities.FindIntersectingLink(textMesh, Input.mousePosition, null);
        if (idx == -1)
            return "";
        var lInf = textMesh.textInfo.linkInfo[idx];
        return lInf.GetLinkID();
    }

    public static List<int> GetLineBeginCharacterIndices(TextMeshProUGUI textMesh)
    {
        var offsets = new List<int>();
        int l = 0;
        for (int i = 0; i < textMesh.textInfo.characterCount && i < textMesh.textInfo.characterInfo.Length; i++)
        {
            var c = textMesh.textInfo.characterInfo[i];
            if (c.lineNumber > l)
            {
                l = c.lineNumber;
                offsets.Add(i);
            }
        }
        return offsets;
    }

    /// <summary>
    /// Point on a circle for an angle in degrees, with y negated: angle 0 gives (r, 0) and angle 90
    /// gives (0, -r).
    /// </summary>
    public static Vector2 GetCircleCurve(float radius, float angle) => new Vector2(radius * Mathf.Cos(angle * Mathf.Deg2Rad), -radius * Mathf.Sin(angle * Mathf.Deg2Rad));

    /// <summary>
    /// Vertex index of the first visible character after j and no further than last, or -1 when
    /// none remains; callers treat -1 as marking the line's last visible glyph.
    /// </summary>
    static int GetNextVisibleVertexIndex(TMP_TextInfo textInfo, int j, int last)
    {
        for (j++; j <= last; j++)
        {
            if (textInfo.characterInfo[j].isVisible)
                return textInfo.characterInfo[j].vertexIndex;
        }
        return -1;
    }

    // in line, not whole paragraph
    public static void MakeCurveText(TextMeshProUGUI textMesh, CurveInfo curveInfo)
    {
        // Glyph gaps become arc lengths around a circle centred on curveInfo.startAngle; each
        // glyph quad is rotated to the arc angle at its midpoint and moved to that point on the
        // circle. A mesh with no vertices returns before anything is touched.
        if (textMesh.mesh.vertices.Length == 0) return;

        // A non-positive radius falls back to 1000.
        float radius = curveInfo.radius > 0 ? curveInfo.radius : 1000;
        float angle = curveInfo.startAngle;
        float spacing = curveInfo.spacing;
        bool flip = curveInfo.flip;

        // Regenerates the layout so textInfo holds the straight glyph quads that the new vertices
        // are derived from.
        textMesh.ForceMeshUpdate(false, false);
        TMP_TextInfo textInfo = textMesh.textInfo;

        var charCount = textInfo.characterCount;
        Matrix4x4 matrix;
        Vector3[][] vertices = new Vector3[0][];

        if (vertices.Length < textInfo.meshInfo.Length)
            vertices = new Vector3[textInfo.meshInfo.Length][];

        // Each sub-mesh gets a fresh zeroed array, so vertices of characters that are not visible
        // stay at the origin.
        for (int i = 0; i < textInfo.meshInfo.Length; i++)
        {
            int len = textInfo.meshInfo[i].vertices.Length;
            vertices[i] = new Vector3[len];
        }

        // With no characters or no lines, the meshes stay as ForceMeshUpdate left them.
        if (charCount == 0)
            return;

        var lineCount = textInfo.lineCount;

        if (lineCount == 0)
            return;

        for (int i = 0; i < lineCount; i++)
        {
            int first = textInfo.lineInfo[i].firstCharacterIndex;
            int last = textInfo.lineInfo[i].lastCharacterIndex;

            // calculate curve length L
            var spacings = new List<float>();
            // K scales horizontal glyph distances by 60 / fontSize and w adds spacing; the last
            // visible glyph gets w 0, so length is the sum of gaps between glyph origins.
            float K = 60 / textMesh.fontSize;
            float length = 0;
            for (int j = first; j <= last; j++)
            {
                if (textInfo.characterInfo[j].isVisible)
                {
                    var materialIndex = textInfo.characterInfo[j].materialReferenceIndex;
                    var vertexIndex0 = textInfo.characterInfo[j].vertexIndex;
                    var vertexIndex1 = GetNextVisibleVertexIndex(textInfo, j, last);
                    var vertices0 = textInfo.meshInfo[materialIndex].vertices;
                    float w = vertexIndex1 == -1 ? 0 : K * (vertices0[vertexIndex1].x - vertices0[vertexIndex0].x) + spacing;
                    length += w;
                    spacings.Add(w);
                }
            }

            // R converts w into degrees of arc. Example: fontSize 30 and radius 300 give R 0.1 and
            // K 2, so glyphs 15 units apart with spacing 0 give w 30 and advance 3 degrees each.
            // Starting a at angle minus half the line's total arc centres the line on startAngle.
            float R = 1 * textMesh.fontSize / radius;
            float a = angle - length * R / 2;
            // bc is the midpoint between the line's first and last character corners; every glyph
            // is first stacked onto bc, keeping its shape and its bottom's offset from the
            // baseline, and the circle placement then spreads them out.
            var bc = (textInfo.characterInfo[first].bottomLeft + textInfo.characterInfo[last].topRight) / 2;
            float baseLine = textInfo.characterInfo[first].baseLine;
            // c is the circle point at the centre angle; subtracting it below makes each glyph's
            // offset relative to where the line's middle sits.
            var c = GetCircleCurve(radius, angle);
            for (int j = first; j <= last; j++)
            {
                if (textInfo.characterInfo[j].isVisible)
                {
                    var materialIndex = textInfo.characterInfo[j].materialReferenceIndex;
                    var vertexIndex0 = textInfo.characterInfo[j].vertexIndex;
                    var vertexIndex1 = GetNextVisibleVertexIndex(textInfo, j, last);
                    var vertices0 = textInfo.meshInfo[materialIndex].vertices;

                    float w = vertexIndex1 == -1 ? 0 : K * (vertices0[vertexIndex1].x - vertices0[vertexIndex0].x) + spacing;

                    var q = new Vector3(0, vertices0[vertexIndex0].y - baseLine, 0);
                    vertices[materialIndex][vertexIndex0] = bc + q;
                    vertices[materialIndex][vertexIndex0 + 1] = bc + (vertices0[vertexIndex0 + 1] - vertices0[vertexIndex0]) + q;
                    vertices[materialIndex][vertexIndex0 + 2] = bc + (vertices0[vertexIndex0 + 2] - vertices0[vertexIndex0]) + q;
                    vertices[materialIndex][vertexIndex0 + 3] = bc + (vertices0[vertexIndex0 + 3] - vertices0[vertexIndex0]) + q;

                    // Each glyph turns by the arc angle at its midpoint, a + R * w / 2; flip uses
                    // 90 plus that angle instead of 270 minus it and mirrors the y offset below.
                    var p = flip ? (90 + a + R * w / 2) : (270 - a - R * w / 2);
                    matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, p), Vector3.one);
                    vertices[materialIndex][vertexIndex0] = matrix.MultiplyPoint3x4(vertices[materialIndex][vertexIndex0]);
                    vertices[materialIndex][vertexIndex0 + 1] = matrix.MultiplyPoint3x4(vertices[materialIndex][vertexIndex0 + 1]);
                    vertices[materialIndex][vertexIndex0 + 2] = matrix.MultiplyPoint3x4(vertices[materialIndex][vertexIndex0 + 2]);
                    vertices[materialIndex][vertexIndex0 + 3] = matrix.MultiplyPoint3x4(vertices[materialIndex][vertexIndex0 + 3]);

                    var qc = (Vector3)(GetCircleCurve(radius, a) - c);
                    if (flip) qc.y *= -1;

                    vertices[materialIndex][vertexIndex0] += qc;
                    vertices[materialIndex][vertexIndex0 + 1] += qc;
                    vertices[materialIndex][vertexIndex0 + 2] += qc;
                    vertices[materialIndex][vertexIndex0 + 3] += qc;

                    // Advances past this glyph's arc so the next glyph starts where this one ends.
                    a += R * w;
                }
            }
        }

        // Written back per material sub-mesh, and UpdateGeometry sends each one to the renderer.
        for (int i = 0; i < textInfo.meshInfo.Length; i++)
        {
            textInfo.meshInfo[i].mesh.vertices = vertices[i];
            textMesh.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
        }
    }
}
