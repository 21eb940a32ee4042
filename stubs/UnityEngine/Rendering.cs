// Stand-in for Unity's rendering types: renderers, materials as property bags, textures, cameras with real view math, fog settings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];

		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;

		// Like Unity, reading material gives this renderer its own copy of a shared one on first use.
		public Material material
		{
			get { if (m_materials.Length == 0) m_materials = new Material[1]; return Own(0); }
			set { m_materials = m_materials.Length == 0 ? new Material[1] : (Material[])m_materials.Clone(); m_materials[0] = value; }
		}

		public Material[] materials
		{
			get { var list = new Material[m_materials.Length]; for (int i = 0; i < list.Length; i++) list[i] = Own(i); return list; }
			set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// A unit box around the object's pivot, scaled and turned with it (the meshes are not loaded).
		public Bounds bounds => Collider.WorldBounds(transform, Vector3.zero, Vector3.one);

		Material Own(int i)
		{
			Material m = m_materials[i];
			if (!ReferenceEquals(m, null) && ReferenceEquals(m.m_owner, this)) return m;
			Material copy = ReferenceEquals(m, null) ? new Material() : new Material(m) { name = m.name + " (Instance)" };
			copy.m_owner = this;
			m_materials = (Material[])m_materials.Clone();
			m_materials[i] = copy;
			return copy;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class Material : Object
	{
		internal Renderer m_owner;
		readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> m_scales = new Dictionary<string, Vector2>();

		public Material() { }

		public Material(Material source)
		{
			name = source.name;
			m_colors = new Dictionary<string, Color>(source.m_colors);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
			m_offsets = new Dictionary<string, Vector2>(source.m_offsets);
			m_scales = new Dictionary<string, Vector2>(source.m_scales);
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		public void SetColor(string name, Color value) => m_colors[name] = value;
		public Color GetColor(string name) => m_colors.TryGetValue(name, out Color c) ? c : Color.white;
		public void SetTexture(string name, Texture value) => m_textures[name] = value;
		public Texture GetTexture(string name) => m_textures.TryGetValue(name, out Texture t) ? t : null;
		public void SetTextureOffset(string name, Vector2 value) => m_offsets[name] = value;
		public Vector2 GetTextureOffset(string name) => m_offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;
		public void SetTextureScale(string name, Vector2 value) => m_scales[name] = value;
		public Vector2 GetTextureScale(string name) => m_scales.TryGetValue(name, out Vector2 v) ? v : new Vector2(1f, 1f);
	}

	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, DXT1 = 10 }

	public enum FilterMode { Point, Bilinear, Trilinear }

	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		protected int m_width = 2, m_height = 2;

		public int width => m_width;
		public int height => m_height;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	}

	public class Texture2D : Texture
	{
		byte[] m_image;
		Color[] m_pixels;

		public Texture2D() { }

		/// <summary>
		/// The format and mipmap arguments are ignored here, while Unity uses them to choose the
		/// pixel storage and whether mip levels are made.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_width = width; m_height = height; }

		// Keeps the bytes and takes the size from the PNG or JPEG header; anything else fails as in Unity.
		public bool LoadImage(byte[] data)
		{
			if (data == null) return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				m_width = BigEndian(data, 16, 4);
				m_height = BigEndian(data, 20, 4);
				m_image = data;
				return true;
			}
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				// Walks the JPEG segments up to a start-of-frame marker (C0..CF except C4, C8, CC).
				for (int i = 2; i + 9 < data.Length; )
				{
					if (data[i] != 0xFF) { i++; continue; }
					int marker = data[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						m_height = BigEndian(data, i + 5, 2);
						m_width = BigEndian(data, i + 7, 2);
						m_image = data;
						return true;
					}
					if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF) { i += marker == 0xFF ? 1 : 2; continue; }
					i += 2 + BigEndian(data, i + 2, 2);
				}
			}
			return false;
		}

		/// <summary>
		/// The array is kept as given and never read back or checked against the size, while Unity
		/// copies the colours into the texture's own pixels.
		/// </summary>
		public void SetPixels(Color[] colors) => m_pixels = colors;

		/// <summary>
		/// This does nothing here, while in Unity it uploads the pixels changed since the last call
		/// to the graphics card.
		/// </summary>
		public void Apply() { }

		static int BigEndian(byte[] data, int at, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++) v = (v << 8) | data[at + i];
			return v;
		}
	}

	public class Camera : Behaviour
	{
		float m_aspect;

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;

		// The enabled camera on the first active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in Engine.LiveComponents<Camera>())
					if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		// Width over height of the screen unless set.
		public float aspect
		{
			get => m_aspect > 0f ? m_aspect : (Screen.height > 0 ? (float)Screen.width / Screen.height : 1f);
			set => m_aspect = value;
		}

		// Half the view's height and width at one unit of depth (perspective) or in world units (orthographic).
		void HalfExtents(out float halfW, out float halfH)
		{
			halfH = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			halfW = halfH * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			HalfExtents(out float halfW, out float halfH);
			float depth = orthographic ? 1f : p.z;
			if (Math.Abs(depth) < 1e-6f) depth = 1e-6f;
			return new Vector3(0.5f + 0.5f * p.x / (halfW * depth), 0.5f + 0.5f * p.y / (halfH * depth), p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			HalfExtents(out float halfW, out float halfH);
			float depth = orthographic ? 1f : position.z;
			Vector3 p = new Vector3((position.x - 0.5f) * 2f * halfW * depth, (position.y - 0.5f) * 2f * halfH * depth, position.z);
			return transform.position + transform.rotation * p;
		}

		/// <summary>
		/// The whole screen is divided out here, while Unity maps screen points through the
		/// camera's own pixel rectangle, so a camera that covers only part of the screen gives
		/// other results than it would in Unity.
		/// </summary>
		public Vector3 ScreenToViewportPoint(Vector3 position) =>
			new Vector3(position.x / Math.Max(1, Screen.width), position.y / Math.Max(1, Screen.height), position.z);

		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 v = ScreenToViewportPoint(position);
			Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, farClipPlane));
			return new Ray(near, (far - near).normalized);
		}
	}

	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public static class RenderSettings
	{
		public static bool fog;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity = 0.01f;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public static class GeometryUtility
	{
		// Left, right, bottom, top, near, far; normals point into the view volume.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Vector3 pos = t.position, fwd = t.rotation * Vector3.forward, right = t.rotation * Vector3.right, up = t.rotation * Vector3.up;
			float halfH = camera.orthographic ? camera.orthographicSize : (float)Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfW = halfH * camera.aspect;
			var planes = new Plane[6];
			if (camera.orthographic)
			{
				planes[0] = new Plane(right, pos - right * halfW);
				planes[1] = new Plane(-right, pos + right * halfW);
				planes[2] = new Plane(up, pos - up * halfH);
				planes[3] = new Plane(-up, pos + up * halfH);
			}
			else
			{
				planes[0] = new Plane(Inward(Vector3.Cross(up, fwd - right * halfW), fwd), pos);
				planes[1] = new Plane(Inward(Vector3.Cross(up, fwd + right * halfW), fwd), pos);
				planes[2] = new Plane(Inward(Vector3.Cross(right, fwd - up * halfH), fwd), pos);
				planes[3] = new Plane(Inward(Vector3.Cross(right, fwd + up * halfH), fwd), pos);
			}
			planes[4] = new Plane(fwd, pos + fwd * camera.nearClipPlane);
			planes[5] = new Plane(-fwd, pos + fwd * camera.farClipPlane);
			return planes;
		}

		static Vector3 Inward(Vector3 n, Vector3 fwd) => (Vector3.Dot(n, fwd) < 0f ? -n : n).normalized;

		// False when the box lies wholly behind one plane.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
				if (Vector3.Dot(n, c) + p.distance + reach < 0f) return false;
			}
			return true;
		}
	}
}
