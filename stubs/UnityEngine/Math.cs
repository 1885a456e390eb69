// Stand-in for the Unity engine's math types: vectors, colours, rects, matrices,
// Mathf, a seedable Random (PANGOLIN_SEED) and Gradient.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public float sqrMagnitude
		{
			get { return x * x + y * y; }
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x + b.x, a.y + b.y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x - b.x, a.y - b.y);
		}

		public static Vector2 operator *(Vector2 a, float d)
		{
			return new Vector2(a.x * d, a.y * d);
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0f);
		}

		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1})", x, y);
		}
	}

	[Serializable]
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3(float x, float y) : this(x, y, 0f)
		{
		}

		public static Vector3 zero
		{
			get { return new Vector3(0f, 0f, 0f); }
		}

		public static Vector3 one
		{
			get { return new Vector3(1f, 1f, 1f); }
		}

		public static Vector3 up
		{
			get { return new Vector3(0f, 1f, 0f); }
		}

		public float magnitude
		{
			get { return (float)Math.Sqrt(x * x + y * y + z * z); }
		}

		public Vector3 normalized
		{
			get { return magnitude > 1e-5f ? this / magnitude : zero; }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator -(Vector3 a)
		{
			return new Vector3(-a.x, -a.y, -a.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator *(float d, Vector3 a)
		{
			return a * d;
		}

		public static Vector3 operator /(Vector3 a, float d)
		{
			return new Vector3(a.x / d, a.y / d, a.z / d);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return (a - b).magnitude < 1e-5f;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			// Equals uses the same tolerance as ==. Unity's Vector3.Equals compares the components
			// exactly.
			return other is Vector3 && this == (Vector3)other;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		}

		/// <summary>Critically damped smoothing towards target, as Unity's SmoothDamp.</summary>
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
		}

		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			smoothTime = Math.Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float x = omega * deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			Vector3 change = current - target;
			float maxChange = maxSpeed * smoothTime;
			if (change.magnitude > maxChange)
			{
				change = change / change.magnitude * maxChange;
			}
			Vector3 adjustedTarget = current - change;
			Vector3 temp = (currentVelocity + omega * change) * deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * exp;
			Vector3 output = adjustedTarget + (change + temp) * exp;
			if (((target - current).x * (output - target).x + (target - current).y * (output - target).y + (target - current).z * (output - target).z) > 0f)
			{
				output = target;
				currentVelocity = (output - target) / deltaTime;
			}
			return output;
		}

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	[Serializable]
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1f, 1f, 1f); } }
		public static Color yellow { get { return new Color(1f, 0.92f, 0.016f); } }
		public static Color magenta { get { return new Color(1f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f); } }

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public override string ToString()
		{
			return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	[Serializable]
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Vector2 center
		{
			get { return new Vector2(x + width / 2f, y + height / 2f); }
			set
			{
				x = value.x - width / 2f;
				y = value.y - height / 2f;
			}
		}
	}

	public struct Matrix4x4
	{
		private readonly float[] m;

		private Matrix4x4(float[] values)
		{
			m = values;
		}

		private float this[int row, int column]
		{
			// A default-constructed matrix acts as the identity here. In Unity, default(Matrix4x4)
			// is all zeros.
			get { return m == null ? (row == column ? 1f : 0f) : m[row * 4 + column]; }
		}

		/// <summary>Translation and scale (transforms here have no rotation).</summary>
		internal static Matrix4x4 TS(Vector3 pos, Vector3 s)
		{
			return new Matrix4x4(new[]
			{
				s.x, 0f, 0f, pos.x,
				0f, s.y, 0f, pos.y,
				0f, 0f, s.z, pos.z,
				0f, 0f, 0f, 1f
			});
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var values = new float[16];
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					for (int k = 0; k < 4; k++)
					{
						values[row * 4 + column] += a[row, k] * b[k, column];
					}
				}
			}
			return new Matrix4x4(values);
		}

		public Vector3 MultiplyPoint(Vector3 p)
		{
			return new Vector3(
				this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3],
				this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3],
				this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3]);
		}
	}

	public static class Mathf
	{
		public const float Rad2Deg = (float)(180.0 / Math.PI);

		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f, MidpointRounding.ToEven);
		}

		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}

		public static int Min(int a, int b)
		{
			return Math.Min(a, b);
		}

		public static float Min(float a, float b)
		{
			return Math.Min(a, b);
		}

		public static int Max(int a, int b)
		{
			return Math.Max(a, b);
		}

		public static float Max(float a, float b)
		{
			return Math.Max(a, b);
		}

		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float Repeat(float t, float length)
		{
			return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
		}

		public static float Atan2(float y, float x)
		{
			return (float)Math.Atan2(y, x);
		}
	}

	/// <summary>Seeded from PANGOLIN_SEED when set, so that a run can be repeated.</summary>
	public static class Random
	{
		private static System.Random generator = CreateGenerator();

		private static System.Random CreateGenerator()
		{
			int seed;
			return int.TryParse(Environment.GetEnvironmentVariable("PANGOLIN_SEED"), out seed) ? new System.Random(seed) : new System.Random();
		}

		public static void InitState(int seed)
		{
			generator = new System.Random(seed);
		}

		/// <summary>An int from min (inclusive) to max (exclusive); max when min == max.</summary>
		public static int Range(int min, int max)
		{
			return max <= min ? min : generator.Next(min, max);
		}

		/// <summary>A float from min to max, both inclusive.</summary>
		public static float Range(float min, float max)
		{
			// NextDouble stays below 1, so this never returns max, while Unity's Range can.
			return min + (float)generator.NextDouble() * (max - min);
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
	}

	/// <summary>Colour keys interpolated linearly; white when it has none.</summary>
	[Serializable]
	public class Gradient
	{
		/// <summary>
		/// Alpha comes from the colour keys here. Unity takes it from separate alpha keys and
		/// ignores the alpha of colour keys.
		/// </summary>
		public GradientColorKey[] colorKeys = new GradientColorKey[0];

		public Color Evaluate(float time)
		{
			if (colorKeys.Length == 0)
			{
				return Color.white;
			}
			GradientColorKey previous = colorKeys[0];
			if (time <= previous.time)
			{
				return previous.color;
			}
			foreach (GradientColorKey key in colorKeys)
			{
				if (time <= key.time)
				{
					return Color.Lerp(previous.color, key.color, (time - previous.time) / (key.time - previous.time));
				}
				previous = key;
			}
			return previous.color;
		}
	}
}
