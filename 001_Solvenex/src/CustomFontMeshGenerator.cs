using UnityEngine;

namespace Solvenex
{
//  Use below code instead of using Text.font.RequestCharactersInTexture
//  It generates the same mesh as Text should be
//  So that fonts with kerning get character positions right
public class CustomFontMeshGenerator : MonoBehaviour
{
	/// <summary>
	/// The mesh is built once for each character of this string, so changing it after Start only
	/// affects glyph requests.
	/// </summary>
	public string str = "Hello World";

	Font font;
	Mesh mesh;

	/// <summary>
	/// Font.textureRebuilt fires for every font, so other fonts are filtered out here. A rebuild
	/// moves glyphs inside the atlas, which makes the earlier UVs stale.
	/// </summary>
	void OnFontTextureRebuilt(Font changedFont)
	{
		if (changedFont != font)
			return;

		RebuildMesh();
	}

	/// <summary>
	/// Each character becomes one quad: four vertices ordered top-left, top-right, bottom-right,
	/// bottom-left, and two triangles (0,1,2) and (0,2,3). Pen position moves by ch.advance, so
	/// "Hi" starts the i at the H's advance.
	/// </summary>
	void RebuildMesh()
	{
		Vector3[] vertices = new Vector3[str.Length*4];
		int[] triangles = new int[str.Length*6];
		Vector2[] uv = new Vector2[str.Length*4];

		Vector3 pos = Vector3.zero;
		for (int i = 0; i < str.Length; i++)
		{
			CharacterInfo ch;
			font.GetCharacterInfo(str[i], out ch);

			vertices[4*i] = pos + new Vector3(ch.minX, ch.maxY, 0);
			vertices[4*i + 1] = pos + new Vector3(ch.maxX, ch.maxY, 0);
			vertices[4*i + 2] = pos + new Vector3(ch.maxX, ch.minY, 0);
			vertices[4*i + 3] = pos + new Vector3(ch.minX, ch.minY, 0);

			uv[4*i] = ch.uvTopLeft;
			uv[4*i + 1] = ch.uvTopRight;
			uv[4*i + 2] = ch.uvBottomRight;
			uv[4*i + 3] = ch.uvBottomLeft;

			triangles[6*i] = 4*i;
			triangles[6*i + 1] = 4*i + 1;
			triangles[6*i + 2] = 4*i + 2;
			triangles[6*i + 3] = 4*i + 0;
			triangles[6*i + 4] = 4*i + 2;
			triangles[6*i + 5] = 4*i + 3;

			pos += new Vector3(ch.advance, 0, 0);
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = uv;
	}

	void Start()
	{
		font = Font.CreateDynamicFontFromOSFont("Helvetica", 16);
		// This is a static event, so the handler is removed in OnDestroy to avoid calling back
		// into a destroyed object.
		Font.textureRebuilt += OnFontTextureRebuilt;

		//  The magic is here
		font.RequestCharactersInTexture(str);

		mesh = new Mesh();
		GetComponent<MeshFilter>().mesh = mesh;
		GetComponent<MeshRenderer>().material = font.material;

		RebuildMesh();
	}

	void Update()
	{
		//  This is required for the font if you will use different font sizes or styles
		font.RequestCharactersInTexture(str);
	}

	void OnDestroy()
	{
		Font.textureRebuilt -= OnFontTextureRebuilt;
	}
}
}
