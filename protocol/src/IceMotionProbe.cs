/*
 * Records client-side motion diagnostics for the local player's character when a listed
 * command-line flag is present and the process is not the server worker. Command, MovementPlan,
 * Sent and Confirmed build input traces that time each command from issue to send, confirmation,
 * first visible change and first authoritative change. Observe, called per frame, adds a sample
 * comparing the rendered transform with the authoritative position to a fixed buffer of 8192
 * entries. End copies the filled samples, summarizes foreground and background frames separately,
 * and writes everything as JSON. All state is static, and no method here clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BattleDB;
using UnityEngine;

public static class IceMotionProbe {
	/// <summary>
	/// Millisecond fields stay -1 until their event is seen, so a negative value means not reached;
	/// authority positions are the simulation's integer coordinates divided by 10000.
	/// </summary>
	[Serializable] public sealed class InputTrace {
		public int seq, slot, startTick, confirmedTick;
		public string kind;
		public double at;
		public bool focused, superseded;
		public float fromX, fromZ, authorityX, authorityZ, fromFacing, firstFacing, targetX, targetZ;
		public Vector3[] plannedPath;
		public double sentMs = -1, confirmationMs = -1, firstDisplayMs = -1, firstAuthorityMs = -1;
	}

	/// <summary>
	/// Percentiles are read by index from the sorted values, with no interpolation.
	/// </summary>
	[Serializable] public sealed class Metric { public int count; public double p50, p95, p99, max, mean; }
	/// <summary>
	/// A platform is a run of at least two consecutive eligible samples in which the rendered
	/// position moved less than 0.001.
	/// </summary>
	[Serializable] public sealed class Summary {
		public string name;
		public int samples, movingSamples, platformCount, platformFrames, platformsWithLateAuthority;
		public double movingMilliseconds, totalPlatformMilliseconds, longestPlatformMilliseconds;
		public Metric renderFrameMs, movingSpeed, renderedToAuthorityError, authorityChangeIntervalMs, authorityAgeMs;
	}

	[Serializable] private sealed class Report {
		/// <summary>
		/// droppedSamples counts Observe calls made after the buffer filled, and capacity records
		/// the buffer size alongside it.
		/// </summary>
		public int schema = 11, capacity = Capacity, droppedSamples;
		public string scope, exclusions;
		public Summary foreground, background;
		public Sample[] samples;
		public InputTrace[] inputs;
	}

	/// <summary>
	/// excluded is the bitmask built in Observe, and eligible is true only when it is zero.
	/// </summary>
	[Serializable] public struct Sample {
		public double at, frameMs, authorityAgeMs, authorityChangeIntervalMs;
		public int tick, snapshotSeq, excluded;
		public int inputSequence, processedInputSeq, movementInputSeq, presentationMode;
		public bool focused, eligible, predicted, controlsAllowed;
		public float x, z, authorityX, authorityZ, renderedStep, authorityStep, error, speed, facing, authoritativeFacing, previewDistance;
	}
	private const int Capacity = 8192;
	/// <summary>
	/// Read once when the type initialises, so flags cannot switch recording on or off mid-run.
	/// </summary>
	private static readonly bool Enabled = Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-performance-v11") >= 0 ||
		Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-motion-v12") >= 0 || Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-motion-v13") >= 0;
	private static InputTrace latestInput;
	private static readonly List<InputTrace> inputs = new List<InputTrace>();
	private static Sample[] samples;
	private static int count, dropped;
	/// <summary>
	/// havePrevious, actorGuid and previousFocused decide whether the next sample continues from
	/// the last one.
	/// </summary>
	private static bool havePrevious;
	private static string actorGuid;
	private static double start, previousAt, authorityAt;
	private static Vector3 previousRender, previousAuthority;
	private static bool previousFocused;

	public static InputTrace LatestInput { get { return latestInput; } }

	public static void MovementPlan(int seq, List<Vector3> path) {
		// A plan is attached only when its seq matches the newest trace; plans for older commands
		// are ignored.
		if (Enabled && !IceServerWorker.Active && latestInput != null && latestInput.seq == seq) latestInput.plannedPath = path == null ? null : path.ToArray();
	}

	public static void Command(int seq, IcePartyClient.Command command) {
		BattleAnimalPlayer self = BattlePlayers.me;
		// The trace list stops at 2048 entries; later commands are not recorded and latestInput
		// stays on the last recorded one.
		if (!Enabled || IceServerWorker.Active || self == null || self.posobj == null || inputs.Count >= 2048) return;
		// A prior trace still unconfirmed when a new command arrives is marked superseded.
		if (latestInput != null && latestInput.confirmationMs < 0) latestInput.superseded = true;
		Vector3 p = self.posobj.transform.localPosition;
		latestInput = new InputTrace { seq = seq, kind = command.kind, slot = command.slot, at = IcePerformance.Now, fromX = p.x, fromZ = p.z,
			authorityX = self.animal.x / 10000f, authorityZ = self.animal.y / 10000f, fromFacing = self.obj == null ? 0 : self.obj.transform.localEulerAngles.y,
			targetX = command.x, targetZ = command.y, startTick = IcePartyWorld.LastTick, focused = Application.isFocused };
		inputs.Add(latestInput);
	}

	public static void Sent(int seq) {
		if (!Enabled || IceServerWorker.Active) return;
		// Searches newest first and stamps only the first matching trace that has not been sent
		// yet.
		for (int i = inputs.Count - 1; i >= 0; --i)
			if (inputs[i].seq == seq && inputs[i].sentMs < 0) { inputs[i].sentMs = (IcePerformance.Now - inputs[i].at) * 1000; return; }
	}

	public static void Confirmed(int seq) {
		if (!Enabled || IceServerWorker.Active) return;
		// Confirmation is cumulative: Confirmed(7) stamps every pending trace with seq up to 7,
		// for example 5, 6 and 7.
		foreach (InputTrace trace in inputs)
			if (trace.seq <= seq && trace.confirmationMs < 0) {
				trace.confirmationMs = (IcePerformance.Now - trace.at) * 1000;
				trace.confirmedTick = IcePartyWorld.LastTick;
			}
	}

	public static void Observe() {
		if (!Enabled || IceServerWorker.Active) return;
		BattleAnimalPlayer self = BattlePlayers.me;
		bool valid = IcePcGame.Mode == IcePcGame.PcMode.Battle && IcePartyGame.RoomReady &&
			BattlePlayers.start && !BattlePlayers.jiasu && self != null && self.posobj != null && self.posobj.activeInHierarchy;
		// An invalid frame breaks continuity, so the next valid frame does not measure a gap
		// across it.
		if (!valid) { havePrevious = false; return; }
		// The buffer is allocated on the first valid frame, and sample times are measured from
		// that moment.
		if (samples == null) { samples = new Sample[Capacity]; start = IcePerformance.Now; }
		if (count >= Capacity) { dropped++; return; }
		double now = IcePerformance.Now;
		Vector3 render = self.posobj.transform.localPosition;
		Vector3 authority = new Vector3(self.animal.x / 10000f, 0, self.animal.y / 10000f);
		render.y = 0;
		bool focused = Application.isFocused;
		// Continuous needs a previous valid frame, the same actor guid and the same focus state;
		// otherwise frame time and both steps are zero.
		bool continuous = havePrevious && actorGuid == self.animal.guid && previousFocused == focused;
		double frame = continuous ? now - previousAt : 0;
		float step = continuous ? Vector3.Distance(render, previousRender) : 0;
		float authorityStep = continuous ? Vector3.Distance(authority, previousAuthority) : 0;
		float facing = self.obj == null ? 0 : self.obj.transform.localEulerAngles.y;
		InputTrace input = latestInput;
		if (input != null) {
			float travelled = Vector3.Distance(render, new Vector3(input.fromX, 0, input.fromZ));
			float authorityTravel = Vector3.Distance(authority, new Vector3(input.authorityX, 0, input.authorityZ));
			// A stop counts as displayed on a continuous frame with a rendered step under 0.001. A
			// move counts once the character is 0.01 away from its issue point or has turned more
			// than 2 degrees. Any other kind counts once re_state is above zero.
			bool displayed = input.kind == "stop" ? continuous && step < 0.001f :
				input.kind == "move" ? travelled >= 0.01f || Mathf.Abs(Mathf.DeltaAngle(input.fromFacing, facing)) > 2 : self.animal.re_state > 0;
			if (input.firstDisplayMs < 0 && displayed) { input.firstDisplayMs = (now - input.at) * 1000; input.firstFacing = facing; }
			bool authorityChanged = input.kind == "stop" ? !self.animal.is_move : input.kind == "move" ? authorityTravel >= 0.01f : self.animal.re_state > 0;
			// Authority time is recorded only after confirmation, so a change seen before the
			// server confirmed is not counted.
			if (input.firstAuthorityMs < 0 && authorityChanged && input.confirmationMs >= 0) input.firstAuthorityMs = (now - input.at) * 1000;
		}
		// A rendered or authoritative jump of more than 3 units in one frame is treated as a
		// teleport.
		bool teleport = step > 3 || authorityStep > 3;
		double authorityAge = 0;
		// authorityAt marks the last authoritative movement. Each change records the interval
		// since the previous one, except teleports, which restart the timer without recording an
		// interval.
		if (!continuous) authorityAt = now;
		else if (authorityStep > 0.001f) {
			if (!teleport) authorityAge = (now - authorityAt) * 1000;
			authorityAt = now;
		}
		// The bits match the exclusions text written by End.
		int excluded = 0;
		if (!self.animal.is_move) excluded |= 1;
		if (self._lock) excluded |= 2;
		if (self.animal.is_jf) excluded |= 4;
		if (self.is_die || self.animal.hp <= 0) excluded |= 8;
		if (teleport) excluded |= 16;
		if (!continuous || frame <= 0 || frame > .5) excluded |= 32;
		// Casts with re_state above zero are excluded unless re_id / 100000 equals 1.
		if (self.animal.re_state > 0 && self.animal.re_id / 100000 != 1) excluded |= 64;
		// Bit 128 is set when the authoritative position has not changed for more than 0.35
		// seconds.
		if (now - authorityAt > .35) excluded |= 128;
		IcePartyClient.RoomState room = IcePartyClient.ActiveRoom;
		samples[count++] = new Sample { at = now - start, frameMs = frame * 1000, tick = IcePartyWorld.LastTick,
			snapshotSeq = room == null ? 0 : room.snapshotSeq, focused = focused, excluded = excluded, eligible = excluded == 0,
			inputSequence = IceOwnMovementPresentation.Sequence, processedInputSeq = IcePartyGame.OwnFrame == null ? 0 : IcePartyGame.OwnFrame.processedInputSeq,
			movementInputSeq = IcePartyGame.OwnFrame == null ? 0 : IcePartyGame.OwnFrame.movementInputSeq,
			presentationMode = IceOwnMovementPresentation.PresentationMode, previewDistance = IceOwnMovementPresentation.PreviewDistance,
			controlsAllowed = self.can_do(),
			predicted = IceOwnMovementPresentation.Predicting, facing = facing, authoritativeFacing = 90 - IceOwnMovementPresentation.AuthoritativeFacing(self),
			x = render.x, z = render.z, authorityX = authority.x,
			authorityZ = authority.z, renderedStep = step, authorityStep = authorityStep, error = Vector3.Distance(render, authority),
			speed = frame > 0 ? step / (float)frame : 0, authorityAgeMs = (now - authorityAt) * 1000, authorityChangeIntervalMs = authorityAge };
		// The previous values update only after a sample is stored, so frames dropped at capacity
		// leave them unchanged.
		previousRender = render; previousAuthority = authority; previousAt = now;
		previousFocused = focused; actorGuid = self.animal.guid; havePrevious = true;
	}

	/// <summary>
	/// Sorts the list in place and picks percentiles at floor(last * p); with 101 values, last is
	/// 100, so p50, p95 and p99 read indices 50, 95 and 99. An empty list returns count 0 with all
	/// zeros.
	/// </summary>
	private static Metric Stats(List<double> values) {
		Metric result = new Metric { count = values.Count };
		if (values.Count == 0) return result;
		values.Sort();
		int last = values.Count - 1;
		result.p50 = values[last / 2]; result.p95 = values[(int)(last * .95)];
		result.p99 = values[(int)(last * .99)]; result.max = values[last];
		foreach (double value in values) result.mean += value;
		result.mean /= values.Count;
		return result;
	}

	/// <summary>
	/// Runs of fewer than two frames are ignored; late marks a run in which any sample's authority
	/// age exceeded 50 ms.
	/// </summary>
	private static void Platform(Summary result, int frames, double duration, bool late) {
		if (frames < 2) return;
		result.platformCount++;
		result.platformFrames += frames;
		result.totalPlatformMilliseconds += duration;
		result.longestPlatformMilliseconds = Math.Max(result.longestPlatformMilliseconds, duration);
		if (late) result.platformsWithLateAuthority++;
	}

	/// <summary>
	/// samples counts every frame in this focus state. A frame in the other state, or an ineligible
	/// one, closes the current run. Eligible frames with a rendered step under 0.001 extend the run
	/// and others close it, and the final Platform call flushes any run still open at the end.
	/// </summary>
	private static Summary Summarize(Sample[] data, bool focused) {
		Summary result = new Summary { name = focused ? "foreground" : "background" };
		List<double> frames = new List<double>(), speeds = new List<double>(), errors = new List<double>();
		List<double> ages = new List<double>(), authorityIntervals = new List<double>();
		int run = 0;
		double duration = 0;
		bool late = false;
		foreach (Sample sample in data) {
			if (sample.focused == focused) { result.samples++; if (sample.frameMs > 0) frames.Add(sample.frameMs); }
			if (sample.focused != focused || !sample.eligible) {
				Platform(result, run, duration, late); run = 0; duration = 0; late = false;
				continue;
			}
			result.movingSamples++; result.movingMilliseconds += sample.frameMs;
			speeds.Add(sample.speed); errors.Add(sample.error); ages.Add(sample.authorityAgeMs);
			if (sample.authorityChangeIntervalMs > 0) authorityIntervals.Add(sample.authorityChangeIntervalMs);
			if (sample.renderedStep < .001f) { run++; duration += sample.frameMs; late |= sample.authorityAgeMs > 50; }
			else { Platform(result, run, duration, late); run = 0; duration = 0; late = false; }
		}
		Platform(result, run, duration, late);
		result.renderFrameMs = Stats(frames); result.movingSpeed = Stats(speeds);
		result.renderedToAuthorityError = Stats(errors);
		result.authorityChangeIntervalMs = Stats(authorityIntervals);
		result.authorityAgeMs = Stats(ages);
		return result;
	}

	public static void End(string directory, string side) {
		// Needs an absolute directory and a side of host or guest, because side becomes the file
		// name prefix.
		if (!Enabled || IceServerWorker.Active || samples == null || !Path.IsPathRooted(directory)) return;
		if (side != "host" && side != "guest") return;
		// Only the filled part of the buffer is copied, so the JSON holds no empty trailing
		// samples.
		Sample[] data = new Sample[count];
		Array.Copy(samples, data, count);
		Report report = new Report { droppedSamples = dropped, samples = data, inputs = inputs.ToArray(),
			foreground = Summarize(data, true), background = Summarize(data, false),
			scope = "Actual end-of-frame own-character transform versus last applied authoritative position. Platforms are >=2 moving-window intervals below 1mm; they are diagnostic candidates, not proof of network fault. Correlate with authority age/tick and frame duration. No prediction or movement changes.",
			exclusions = "Bitmask: 1 not moving; 2 locked; 4 knocked; 8 dead; 16 >3m teleport; 32 discontinuity/focus change/frame gap >500ms; 64 item/hero cast; 128 no authoritative position change for >350ms. Collision and deliberate stopping can still explain candidates. Bounded to 8192 samples; excess counted." };
		IceQaFiles.WriteText(Path.Combine(directory, side + "-motion-v11.json"), JsonUtility.ToJson(report, true));
		// The startup report goes into the same directory after the motion report.
		IceInputMotionChecks.WriteStartupReport(directory, side);
	}
}
