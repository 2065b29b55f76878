/*
 * Drives the local player through live combat and logs what it decided. Observe refreshes the
 * hostile actor list every 0.15 s and appends a sample every 0.5 s. ShouldHeal, BeginMedicine and
 * EndMedicine control medicine use. Tick moves, casts skills and basic-attacks using the Enemy and
 * NearestDistance from the latest Observe, and Save writes the collected samples to a file. Every
 * action is rate-limited by its own next* time compared against realtimeSinceStartup. Tick and
 * ShouldHeal expect BattlePlayers.me to be set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Policy-safe live-combat actuator. It moves only through committed
/// terrain segments. No teleport, inventory writes or passability bypass.</summary>
public sealed class IceLiveCombatPilot
{
    /// <summary>
    /// One snapshot per 0.5 s; nearestDistance is -1 without an enemy, and medSpent is -1 when
    /// neither a frame nor a raid is available.
    /// </summary>
    [Serializable] private sealed class Sample
    {
        public float seconds, x, z, nearestDistance, medicineCooldown;
        public int hp, maxHp, visibleThreats, medicines, medSpent;
        public string action, target;
    }
    [Serializable] private sealed class Evidence
    {
        public bool alive;
        public int medicineAttempts;
        public string scope = "Real move, one-shot attack, QWER and owned medicine. Ordinary enemies and damage remain active; no hidden actors, teleport, HP or inventory writes.";
        public Sample[] samples;
    }

    private readonly List<Sample> samples = new List<Sample>();
    /// <summary>
    /// Hostile actors from the last observation; Destination also reads this list to score
    /// clearance.
    /// </summary>
    private readonly List<BattleAnimal> threats = new List<BattleAnimal>();
    private readonly float began = Time.realtimeSinceStartup;
    /// <summary>
    /// Last chosen heading, starting at +x; used as a fallback direction and as a small bias toward
    /// continuing the same way.
    /// </summary>
    private Vector3 direction = Vector3.right;
    private float nextObserve, nextSample, nextMove, nextAttack, nextSkill, nextMedicine;
    /// <summary>
    /// Index after the last successful skill, so the rotation resumes with the next skill.
    /// </summary>
    private int cast, medicineAttempts;
    private string action = "start";
    public BattleAnimal Enemy { get; private set; }
    public float NearestDistance { get; private set; } = float.PositiveInfinity;

    /// <summary>
    /// Animal coordinates are divided by 10000 into world units, with y mapped to z.
    /// </summary>
    private static Vector3 Point(BattleAnimal actor) { return new Vector3(actor.animal.x / 10000f, 0, actor.animal.y / 10000f); }
    /// <summary>
    /// Sums quantities of "med" bag entries with positive qty; 0 when there is no raid.
    /// </summary>
    private static int Medicines(IceExtractionGame game)
    { return game.data.raid == null ? 0 : game.data.raid.bag.Where(v => v.id == "med" && v.qty > 0).Sum(v => v.qty); }

    public void Observe(IceExtractionGame game)
    {
        BattleAnimalPlayer me = BattlePlayers.me; if (me == null) return;
        float now = Time.realtimeSinceStartup;
        if (now >= nextObserve)
        {
            // Ordinary, server-visible actors only.
            nextObserve = now + .15f;
            // Enemy becomes the nearest hostile actor, or null when none pass the filter.
            threats.Clear(); Enemy = null; NearestDistance = float.PositiveInfinity;
            Vector3 position = Point(me);
            // Keeps only living actors of another camp that are server-visible, excluding self.
            foreach (BattleAnimal other in BattlePlayers.players.Values)
                if (other != null && other != me && !other.is_die && other.animal.hp > 0 && other.animal.camp != me.animal.camp && IcePartyWorld.IsServerVisible(other))
                {
                    threats.Add(other);
                    float distance = Vector3.Distance(position, Point(other));
                    if (distance < NearestDistance) { Enemy = other; NearestDistance = distance; }
                }
        }
        // The sample throttle returns only after the observation above has run.
        if (now < nextSample) return; nextSample = now + .5f;
        IcePartyGame.PlayerFrame own = IcePartyGame.OwnFrame; Vector3 p = Point(me);
        samples.Add(new Sample { seconds = now - began, x = p.x, z = p.z, hp = me.animal.hp, maxHp = me.attr.max_hp(), visibleThreats = threats.Count,
            nearestDistance = Enemy == null ? -1 : NearestDistance, medicines = Medicines(game), medSpent = own != null && own.usage != null ? own.usage.medSpent : (game.data.raid == null ? -1 : game.data.raid.medSpent),
            medicineCooldown = own == null ? 0 : own.medicineCooldownSeconds, action = action, target = Enemy == null ? "" : Enemy.animal.guid });
    }

    public bool ShouldHeal(IceExtractionGame game)
    {
        BattleAnimalPlayer me = BattlePlayers.me; IcePartyGame.PlayerFrame own = IcePartyGame.OwnFrame;
        // Every condition must hold; e.g. with max HP 200, healing starts below 156 HP, provided
        // no enemy is within 7 units and fewer than 12 attempts have been made.
        return Time.realtimeSinceStartup >= nextMedicine && medicineAttempts < 12 && Medicines(game) > 0 &&
            me.animal.hp < me.attr.max_hp() * .78f && me.animal.re_state == 0 &&
            (own == null || (own.medicineCooldownSeconds <= 0 && own.healingSeconds <= 0)) && (Enemy == null || NearestDistance >= 7);
    }
    /// <summary>
    /// Counts the attempt and stops movement before calling Heal.
    /// </summary>
    public void BeginMedicine()
    { medicineAttempts++; action = "medicine-hold"; IcePcControls.StopMovement(); IceExtractionGame.Instance.Heal(); }
    /// <summary>
    /// A consumed dose waits 15 s and an interrupted one 1.5 s; move, attack and skill timers are
    /// reset so Tick acts immediately.
    /// </summary>
    public void EndMedicine(bool consumed)
    { nextMedicine = Time.realtimeSinceStartup + (consumed ? 15 : 1.5f); nextMove = nextAttack = nextSkill = Time.realtimeSinceStartup; action = consumed ? "medicine-completed" : "medicine-interrupted"; }

    /// <summary>
    /// Scores 16 directions 22.5 degrees apart, each a 3.5-unit step, and considers only walkable
    /// segments.
    /// </summary>
    private Vector3 Destination(Vector3 position, Vector3 preferred, bool retreat, float range)
    {
        // When retreating, the wanted direction points away from the enemy instead of toward the
        // preferred point.
        Vector3 want = preferred - position; if (retreat && Enemy != null) want = position - Point(Enemy);
        if (want.sqrMagnitude < .01f) want = direction; want.Normalize();
        Vector3 selected = position; float best = float.NegativeInfinity;
        // Short segment candidates.
        for (int i = 0; i < 16; i++)
        {
            float angle = i * Mathf.PI / 8; Vector3 step = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * 3.5f;
            Vector3 destination = position + step;
            if (!IcePcControls.IsWorldSegmentWalkable(position, destination)) continue;
            // Alignment with the wanted direction weighs 2, with the previous heading 0.3; any
            // threat within 5.5 units (players) or 3.8 units (others) costs 5 per unit of
            // intrusion.
            float score = Vector3.Dot(step.normalized, want) * 2 + Vector3.Dot(step.normalized, direction) * .3f;
            float clearance = float.PositiveInfinity;
            foreach (BattleAnimal other in threats)
            {
                float distance = Vector3.Distance(destination, Point(other)); clearance = Math.Min(clearance, distance);
                float unsafeDistance = other.animal.type == unit_type.Player ? 5.5f : 3.8f;
                if (distance < unsafeDistance) score -= (unsafeDistance - distance) * 5;
            }
            if (Enemy != null)
            {
                float distance = Vector3.Distance(destination, Point(Enemy));
                // Retreat rewards clearance (capped at 12) times 1.5; otherwise the score drops
                // with distance from 0.85 of range clamped to 4.5-7, e.g. range 10 gives an ideal
                // of 7.
                score += retreat ? Math.Min(12, clearance) * 1.5f : -Math.Abs(distance - Mathf.Clamp(range * .85f, 4.5f, 7)) * .7f;
            }
            // If no segment is walkable, selected stays at position.
            if (score > best) { selected = destination; best = score; }
        }
        // The heading only changes when an actual step was chosen.
        if ((selected - position).sqrMagnitude > .1f) direction = (selected - position).normalized;
        return selected;
    }

    public void Tick(IceExtractionGame game, IcePatrolJourney patrol)
    {
        BattleAnimalPlayer me = BattlePlayers.me; float now = Time.realtimeSinceStartup;
        Vector3 position = Point(me); float healthFraction = me.animal.hp / (float)Math.Max(1, me.attr.max_hp()); float range = IcePcSkillKit.BasicAttackRange;
        // Retreats when hurt below 78 percent while holding medicine, or when closer than max(3.5,
        // 0.62 x range), e.g. 4.96 for range 8.
        bool retreat = Enemy != null && ((healthFraction < .78f && Medicines(game) > 0) || NearestDistance < Math.Max(3.5f, range * .62f));
        // With no enemy, skills and attacks aim 3 units ahead along the current heading.
        Vector3 target = Enemy == null ? position + direction * 3 : Point(Enemy);
        if (now >= nextMove)
        {
            nextMove = now + .4f; Vector3 preferred = patrol == null ? position + direction * 5 : patrol.Destination(position);
            Vector3 destination = Destination(position, preferred, retreat, range);
            // Moves only when the destination is more than 0.5 units away.
            if ((destination - position).sqrMagnitude > .25f && IcePcControls.MoveToWorld(destination)) action = retreat ? "retreat" : "kite-move";
        }
        // Prefer skill 1 while retreating; otherwise rotate through the four skills.
        if (now >= nextSkill)
        {
            // Tries up to four skills starting at firstIndex; the first successful cast wins,
            // records the next index, and delays the basic attack by 0.2 s.
            nextSkill = now + .45f; int firstIndex = retreat && IcePcSkillKit.CanCast(1) ? 1 : cast % 4;
            for (int step = 0; step < 4; step++)
            {
                int index = (firstIndex + step) % 4;
                if (!IcePcSkillKit.CanCast(index) || !IcePcSkillKit.TryCastWorld(index, target)) continue;
                cast = index + 1; action = "skill-" + index; nextAttack = now + .2f; break;
            }
        }
        // Attacks only with no enemy or within range and a clear projectile path; a hit waits 0.65
        // s, while a failure retries after 0.2 s.
        if (now >= nextAttack)
        { nextAttack = now + .2f; if ((Enemy == null || NearestDistance <= range) && IcePcControls.IsWorldProjectileSegmentClear(position, target) && IcePcSkillKit.TryBasicAttackWorld(target))
            {
                action = "single-attack"; nextAttack = now + .65f;
            }
        }
    }
    /// <summary>
    /// Writes &lt;side&gt;-live-combat-decisions.json with the survival flag, attempt count and
    /// samples.
    /// </summary>
    public void Save(string directory, string side, bool alive)
    {
        IceQaFiles.WriteText(Path.Combine(directory, side + "-live-combat-decisions.json"),
            JsonUtility.ToJson(new Evidence { alive = alive, medicineAttempts = medicineAttempts, samples = samples.ToArray() }, true));
    }
}
