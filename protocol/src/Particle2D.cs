/*
 * Simulates and draws 2D sprite particles as an NGUI widget. Update spawns particles into the
 * units list, ages and moves each one by the curves at its fraction of life, removes expired ones
 * after the loop, and calls Refresh so NGUI rebuilds the geometry. OnFill then writes one
 * four-vertex quad per live particle, with UVs cut from its atlas sprite. Reset empties the list
 * and the spawn counters, which also lets a playOnce burst fire again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>One particle of a Particle2D: where it is, how it moves and how long it has lived.</summary>
public class ParticleUnit
{
	/// <summary>
	/// World coordinates when the emitter's worldSpace is set, else the widget's local space;
	/// OnFill converts back to local.
	/// </summary>
	public Vector3 position;
	public Vector2 velocity;
	public Vector3 rotation;
	public float startSize;
	public float size;
	public float life;
	public float lifeTime;
	public string spriteName;
	public Color color = Color.white;
}

/// <summary>
/// An NGUI 2D particle emitter: particles of the atlas's sprites spawn at spwnRate a second (all
/// at once with playOnce) from a point, circle or rectangle, up to maxParticles; over each one's
/// life they move, turn, scale and change colour as the curves say, and each is drawn as a quad.
/// </summary>
public class Particle2D : UIWidget
{
	public enum Emitter { Point, Circle, Rect }

	public UIAtlas atlas;
	public List<string> sprites = new List<string>();
	public bool worldSpace;
	public Emitter emitter = Emitter.Point;
	public float spwnRate = 10f;
	public bool looping = true;
	public float duration = 1f;
	public int maxParticles = 50;
	public bool playOnce;
	public float emitterRadius;
	public float emitterWidth;
	public float emitterHeight;
	public float minLifeTime = 1f;
	public float maxLifeTime = 1f;
	public float minSize = 16f;
	public float maxSize = 16f;
	public bool useSizeRate;
	public AnimationCurve sizeRate;
	public bool useVelocity;
	public float minAngle;
	public float maxAngle = 360f;
	public float minPower;
	public float maxPower;
	public bool useAcceleration;
	public AnimationCurve accelerationRate;
	public bool useRotation;
	public Vector3 minRotation;
	public Vector3 maxRotation;
	public bool useRotationRate;
	public AnimationCurve rotationRateX;
	public AnimationCurve rotationRateY;
	public AnimationCurve rotationRateZ;
	public bool useForce;
	public Vector2 force;
	public bool useAnimatedColor;
	public List<Color> colors = new List<Color>();
	/// <summary>How many particles have spawned since the last Reset.</summary>
	public int curParticleIndex;

	private readonly List<ParticleUnit> units = new List<ParticleUnit>();
	/// <summary>
	/// Expired particles are gathered here and removed after the update loop, because removing from
	/// units while iterating it would throw.
	/// </summary>
	private readonly List<ParticleUnit> removable = new List<ParticleUnit>();
	private float elapsed;
	/// <summary>
	/// Fractional spawns carried between frames: at spwnRate 10 and 0.016 s frames it gains 0.16 a
	/// frame, so the seventh frame reaches 1.12, spawns one and keeps 0.12.
	/// </summary>
	private float spawnCarry;

	public override Material material { get { return atlas != null ? atlas.spriteMaterial : null; } }

	public void Reset()
	{
		units.Clear();
		removable.Clear();
		elapsed = 0f;
		spawnCarry = 0f;
		curParticleIndex = 0;
		Refresh();
	}

	/// <summary>The particle goes at the end of this frame's update.</summary>
	public void AddRemovableObject(ParticleUnit obj)
	{
		if (!removable.Contains(obj))
			removable.Add(obj);
	}

	public void Refresh()
	{
		MarkAsChanged();
	}

	public string GetSpriteNameRandomly()
	{
		return sprites.Count == 0 ? string.Empty : sprites[Random.Range(0, sprites.Count)];
	}

	/// <summary>The colour at compareRate (0..1) of the particle's life, between the listed colours.</summary>
	public Color GetColor(float compareRate)
	{
		if (colors.Count == 0)
			return Color.white;
		// With three colours at rate 0.75, at is 1.5, so i is 1 and the result lies halfway
		// between colors[1] and colors[2]; at rate 1, i is 2 and the last colour comes back
		// unchanged.
		float at = Mathf.Clamp01(compareRate) * (colors.Count - 1);
		int i = Mathf.Min((int)at, colors.Count - 1);
		return i + 1 < colors.Count ? Color.Lerp(colors[i], colors[i + 1], at - i) : colors[i];
	}

	void Update()
	{
		float dt = Time.deltaTime;
		elapsed += dt;
		if (playOnce)
		{
			// The count runs since Reset, not over live particles, so the burst fills to
			// maxParticles in one frame and does not repeat until Reset.
			while (curParticleIndex < maxParticles)
				Spawn();
		}
		else if (looping || elapsed < duration)
		{
			// Without looping, new spawns stop once elapsed passes duration; particles already out
			// still age until they expire.
			spawnCarry += spwnRate * dt;
			for (; spawnCarry >= 1f; spawnCarry -= 1f)
				if (units.Count < maxParticles)
					Spawn();
		}
		foreach (ParticleUnit p in units)
		{
			p.life += dt;
			if (p.life >= p.lifeTime)
			{
				AddRemovableObject(p);
				continue;
			}
			float rate = p.life / p.lifeTime;
			Vector2 velocity = p.velocity;
			// The acceleration curve scales only this frame's step; the stored velocity stays as
			// it was.
			if (useAcceleration && accelerationRate != null)
				velocity *= accelerationRate.Evaluate(rate);
			if (useForce)
				p.velocity += force * dt;
			p.position += (Vector3)(velocity * dt);
			if (useRotationRate)
				p.rotation += new Vector3(Rate(rotationRateX, rate), Rate(rotationRateY, rate), Rate(rotationRateZ, rate)) * dt;
			p.size = p.startSize * (useSizeRate && sizeRate != null ? sizeRate.Evaluate(rate) : 1f);
			if (useAnimatedColor)
				p.color = GetColor(rate);
		}
		foreach (ParticleUnit p in removable)
			units.Remove(p);
		removable.Clear();
		Refresh();
	}

	private static float Rate(AnimationCurve curve, float rate)
	{
		return curve != null ? curve.Evaluate(rate) : 0f;
	}

	private void Spawn()
	{
		Vector3 at = Vector3.zero;
		if (emitter == Emitter.Circle)
			at = Random.insideUnitCircle * emitterRadius;
		else if (emitter == Emitter.Rect)
			at = new Vector3(Random.Range(-emitterWidth, emitterWidth) / 2f, Random.Range(-emitterHeight, emitterHeight) / 2f, 0f);
		var p = new ParticleUnit
		{
			position = worldSpace ? transform.TransformPoint(at) : at,
			lifeTime = Mathf.Max(0.01f, Random.Range(minLifeTime, maxLifeTime)),
			startSize = Random.Range(minSize, maxSize),
			spriteName = GetSpriteNameRandomly(),
			color = GetColor(0f),
		};
		p.size = p.startSize;
		if (useVelocity)
		{
			float angle = Random.Range(minAngle, maxAngle) * Mathf.Deg2Rad;
			// Angles are in degrees: 90 gives the unit vector (0, 1), scaled by a power between
			// minPower and maxPower.
			p.velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Random.Range(minPower, maxPower);
		}
		if (useRotation)
			p.rotation = new Vector3(Random.Range(minRotation.x, maxRotation.x), Random.Range(minRotation.y, maxRotation.y), Random.Range(minRotation.z, maxRotation.z));
		units.Add(p);
		curParticleIndex++;
	}

	/// <summary>Writes one quad a particle: its sprite's corners, turned by its z rotation.</summary>
	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
	{
		Texture texture = atlas != null ? atlas.texture : null;
		foreach (ParticleUnit p in units)
		{
			Vector3 centre = worldSpace ? transform.InverseTransformPoint(p.position) : p.position;
			Quaternion turn = Quaternion.Euler(0f, 0f, p.rotation.z);
			float half = p.size / 2f;
			// Corners go bottom-left, top-left, top-right, bottom-right, matching the UV order
			// below.
			verts.Add(centre + turn * new Vector3(-half, -half));
			verts.Add(centre + turn * new Vector3(-half, half));
			verts.Add(centre + turn * new Vector3(half, half));
			verts.Add(centre + turn * new Vector3(half, -half));
			UISpriteData data = atlas != null ? atlas.GetSprite(p.spriteName) : null;
			Rect uv = data != null && texture != null
				? new Rect(data.x / (float)texture.width, 1f - (data.y + data.height) / (float)texture.height, data.width / (float)texture.width, data.height / (float)texture.height)
				: new Rect(0f, 0f, 1f, 1f);
			uvs.Add(new Vector2(uv.xMin, uv.yMin));
			uvs.Add(new Vector2(uv.xMin, uv.yMax));
			uvs.Add(new Vector2(uv.xMax, uv.yMax));
			uvs.Add(new Vector2(uv.xMax, uv.yMin));
			for (int i = 0; i < 4; i++)
				cols.Add(p.color);
		}
	}
}
