// Stand-in for TextMesh Pro: text components and their text info. Glyphs are laid out plainly:
// each character is half the font size wide, lines are 1.2 font sizes apart, words wrap at the
// width of the rect, and rich-text tags take no room (a <sprite> takes one character).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	/// <summary>
	/// Only two of TextMesh Pro's alignments exist here, and layout ignores alignment: lines always
	/// start at the rect's left edge.
	/// </summary>
	public enum TextAlignmentOptions { TopLeft = 0x101, TopJustified = 0x110 }

	public struct TMP_CharacterInfo
	{
		public char character;
		public int index, lineNumber, vertexIndex, materialReferenceIndex;
		public bool isVisible;
		public Vector3 bottomLeft, topRight;
		public float baseLine;
	}

	public struct TMP_LineInfo { public int firstCharacterIndex, lastCharacterIndex; }

	public struct TMP_MeshInfo
	{
		public Mesh mesh;
		public Vector3[] vertices;
	}

	public struct TMP_LinkInfo
	{
		internal string id;
		public int linkTextfirstCharacterIndex, linkTextLength;
		public string GetLinkID() => id ?? "";
	}

	public class TMP_TextInfo
	{
		public int characterCount, lineCount, linkCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
	}

	public class TMP_Text : MaskableGraphic
	{
		string m_text = "";
		float m_fontSize = 36f, m_characterSpacing, m_lineSpacing;
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public Color32 faceColor { get; set; } = Color.white;

		[System.NonSerialized] TMP_TextInfo info;
		[System.NonSerialized] internal Mesh m_mesh;
		[System.NonSerialized] float laidOutWidth = -1f;

		public virtual string text { get => m_text; set { if (m_text == value) return; m_text = value ?? ""; SetVerticesDirty(); } }
		public float fontSize { get => m_fontSize; set { m_fontSize = value; SetVerticesDirty(); } }
		public float characterSpacing { get => m_characterSpacing; set { m_characterSpacing = value; SetVerticesDirty(); } }
		public float lineSpacing { get => m_lineSpacing; set { m_lineSpacing = value; SetVerticesDirty(); } }

		public override void SetVerticesDirty() => laidOutWidth = -1f;

		float Advance => m_fontSize * (0.5f + m_characterSpacing / 100f);
		float LineHeight => m_fontSize * (1.2f + m_lineSpacing / 100f);
		Rect Area => rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);

		// The mesh and text info as last drawn; both follow the text, its size and the rect's width.
		public TMP_TextInfo textInfo { get { Refresh(); return info; } }
		public Mesh mesh { get { Refresh(); return m_mesh; } }
		/// <summary>
		/// Reading textInfo or mesh lays the text out on demand. In TextMesh Pro, both keep what
		/// the last render or ForceMeshUpdate left.
		/// </summary>
		void Refresh() { if (info == null || laidOutWidth != Area.width) ForceMeshUpdate(); }

		public float preferredWidth => GetPreferredValues(m_text).x;
		public float preferredHeight => GetPreferredValues(m_text).y;

		// The width unwrapped; the height wrapped at the rect's width.
		public Vector2 GetPreferredValues(string text)
		{
			var chars = Parse(text, null);
			float width = 0f, x = 0f;
			foreach (var c in chars)
			{
				if (c.character == '\n') x = 0f;
				else width = Mathf.Max(width, x += Advance);
			}
			int lines = chars.Count == 0 ? 0 : Layout(chars, Area.width) + 1;
			return new Vector2(width, lines * LineHeight);
		}

		public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
		{
			// Both flags are ignored, so layout runs even on an inactive object; TextMesh Pro
			// skips that unless ignoreActiveState is set.
			Rect area = Area;
			var links = new List<TMP_LinkInfo>();
			var chars = Parse(m_text, links);
			int lastLine = Layout(chars, area.width);
			var lines = new TMP_LineInfo[chars.Count == 0 ? 0 : lastLine + 1];
			var vertices = new List<Vector3>();
			for (int i = 0; i < chars.Count; i++)
			{
				TMP_CharacterInfo c = chars[i];
				float top = area.y + area.height - c.lineNumber * LineHeight;
				c.baseLine = top - m_fontSize * 0.8f;
				c.bottomLeft = new Vector3(area.x + c.bottomLeft.x, c.baseLine - m_fontSize * 0.2f, 0f);
				c.topRight = new Vector3(c.bottomLeft.x + Advance, top, 0f);
				c.vertexIndex = vertices.Count;
				if (c.isVisible)
				{
					vertices.Add(c.bottomLeft);
					vertices.Add(new Vector3(c.bottomLeft.x, c.topRight.y, 0f));
					vertices.Add(c.topRight);
					vertices.Add(new Vector3(c.topRight.x, c.bottomLeft.y, 0f));
				}
				chars[i] = c;
				if (i == 0 || chars[i - 1].lineNumber != c.lineNumber) lines[c.lineNumber].firstCharacterIndex = i;
				lines[c.lineNumber].lastCharacterIndex = i;
			}
			m_mesh = new Mesh();
			// Only vertices are set, with no triangles, UVs or colors, unlike a TextMesh Pro mesh.
			m_mesh.vertices = vertices.ToArray();
			info = new TMP_TextInfo
			{
				characterCount = chars.Count, characterInfo = chars.ToArray(),
				lineCount = lines.Length, lineInfo = lines,
				linkCount = links.Count, linkInfo = links.ToArray(),
				meshInfo = new[] { new TMP_MeshInfo { mesh = m_mesh, vertices = m_mesh.vertices } },
			};
			laidOutWidth = area.width;
		}

		// The characters of the text with their source index; tags are left out, links collected.
		static List<TMP_CharacterInfo> Parse(string text, List<TMP_LinkInfo> links)
		{
			var chars = new List<TMP_CharacterInfo>();
			int open = -1;
			for (int i = 0; i < (text ?? "").Length; i++)
			{
				// Any text between < and > is dropped as a tag, while TextMesh Pro prints a tag it
				// doesn't know as plain characters.
				int end = text[i] == '<' ? text.IndexOf('>', i) : -1;
				if (end < 0)
				{
					chars.Add(new TMP_CharacterInfo { character = text[i], index = i, isVisible = !char.IsWhiteSpace(text[i]) });
					continue;
				}
				string tag = text.Substring(i + 1, end - i - 1).Trim();
				if (tag == "br") chars.Add(new TMP_CharacterInfo { character = '\n', index = i });
				else if (tag.StartsWith("sprite")) chars.Add(new TMP_CharacterInfo { character = '\u25A1', index = i, isVisible = true });
				else if (tag.StartsWith("link=") && links != null)
				{
					links.Add(new TMP_LinkInfo { id = tag.Substring(5).Trim('"', '\''), linkTextfirstCharacterIndex = chars.Count });
					open = links.Count - 1;
				}
				else if (tag == "/link" && open >= 0)
				{
					TMP_LinkInfo l = links[open];
					l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex;
					links[open] = l;
					open = -1;
				}
				i = end;
			}
			if (open >= 0) { TMP_LinkInfo l = links[open]; l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex; links[open] = l; }
			return chars;
		}

		// Gives each character its line and its x offset (in bottomLeft.x); returns the last line.
		int Layout(List<TMP_CharacterInfo> chars, float width)
		{
			float adv = Advance, x = 0f;
			int line = 0, lineStart = 0, lastSpace = -1;
			for (int k = 0; k < chars.Count; k++)
			{
				TMP_CharacterInfo c = chars[k];
				if (c.character != '\n' && width > 0f && x + adv > width + 0.01f && k > lineStart)
				{
					int from = lastSpace >= lineStart ? lastSpace + 1 : k;
					line++;
					x = 0f;
					for (int j = from; j < k; j++) { TMP_CharacterInfo w = chars[j]; w.lineNumber = line; w.bottomLeft.x = x; x += adv; chars[j] = w; }
					lineStart = from;
				}
				c.lineNumber = line;
				c.bottomLeft.x = x;
				chars[k] = c;
				if (c.character == '\n') { line++; x = 0f; lineStart = k + 1; }
				else { x += adv; if (c.character == ' ') lastSpace = k; }
			}
			return chars.Count == 0 ? 0 : chars[chars.Count - 1].lineNumber;
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
		// Hands the mesh to the renderer: it is what the text now shows.
		public void UpdateGeometry(Mesh mesh, int index) { if (index == 0) m_mesh = mesh; }
	}

	public static class TMP_TextUtilities
	{
		static bool Contains(TMP_Text text, TMP_CharacterInfo c, Vector3 position)
		{
			Vector3 bl = text.transform.TransformPoint(c.bottomLeft), tr = text.transform.TransformPoint(c.topRight);
			return position.x >= bl.x && position.x <= tr.x && position.y >= bl.y && position.y <= tr.y;
		}

		// The character under the screen position (overlay canvas: the camera is not needed), or -1.
		public static int FindIntersectingCharacter(TMP_Text text, Vector3 position, Camera camera, bool visibleOnly)
		{
			TMP_TextInfo info = text.textInfo;
			for (int i = 0; i < info.characterCount; i++)
				if ((!visibleOnly || info.characterInfo[i].isVisible) && Contains(text, info.characterInfo[i], position)) return i;
			return -1;
		}

		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
		{
			TMP_TextInfo info = text.textInfo;
			for (int l = 0; l < info.linkCount; l++)
				for (int i = info.linkInfo[l].linkTextfirstCharacterIndex; i < info.linkInfo[l].linkTextfirstCharacterIndex + info.linkInfo[l].linkTextLength; i++)
					if (Contains(text, info.characterInfo[i], position)) return l;
			return -1;
		}
	}
}
