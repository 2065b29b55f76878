/*
 * Exercises ResourceManager's pooled action-effect leases, but only when "--ice-online-smoke" is
 * on the command line and IceServerWorker is not active. It creates a manager and disabled unit
 * owners and injects the manager into their private m_actionResources field by reflection. One
 * cannon effect is then taken through prewarm, play, duplicate return, expiry, reuse by a second
 * owner, owner disable and destroy, and scene cleanup, with every outcome passed to check(passed,
 * description). Waits for a lease to end use two-second real-time deadlines, so a lease that never
 * ends fails its check instead of hanging. The finally block clears effects and destroys the
 * created objects even if a step throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class IceActionEffectChecks
{
    public static IEnumerator Verify(Action<bool, string> check)
    {
        if (Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-online-smoke") < 0)
            yield break;
        if (IceServerWorker.Active)
            yield break;
        var root = new GameObject("ActionEffectLifetimeQA");
        var manager = root.AddComponent<ResourceManager>();
        var ownerRoot = new GameObject("ActionEffectOwnerQA");
        var owner = ownerRoot.AddComponent<unit>();
        owner.enabled = false;
        var secondRoot = new GameObject("ActionEffectNextOwnerQA");
        var second = secondRoot.AddComponent<unit>();
        second.enabled = false;
        // Both owners share one manager so a lease can move from one owner to the other.
        var resourceField = typeof(unit).GetField("m_actionResources",
                BindingFlags.Instance | BindingFlags.NonPublic);
        resourceField.SetValue(owner, manager);
        resourceField.SetValue(second, manager);
        GameObject directRoot = null;
        // Two units to the right of the local player when there is one, otherwise the origin.
        var pose = BattlePlayers.me != null ? BattlePlayers.me.obj.transform.position + new Vector3(2f, 0f, 0f) : Vector3.zero;
        try
        {
            var roleAttacks = new HashSet<string>();
            // SetEquals requires exactly these three names, so a missing or extra effect fails the
            // check.
            IceBattlePrewarm.CollectAttackEffects(Resources.Load<TextAsset>("unit/snow_m002/snow_m002").text, roleAttacks);
            check(roleAttacks.SetEquals(new[] { "cannon_release01", "cannon_release02", "cannon_release02_02" }),
                    "Original role attack XML selects all three shared muzzle effects");
            var cannon = Resources.Load<GameObject>("effect/cannon_release01");
            manager.PrewarmEffect("cannon_release01", cannon, true);
            check(manager.PooledEffectCount == 1 && manager.PendingEffectCount == 0,
                    "Action preload creates one inactive reusable effect without a stale timer");
            // Recorded so the reuse check can show that taking the effect again did not
            // instantiate a new object.
            int created = manager.CreatedEffectCount;
            var first = manager.CreateActionEffect("cannon_release01");
            first.transform.position = pose;
            // Played twice and then deleted once on purpose, so the check can show that repeated
            // returns still leave one pending entry and one active lease.
            manager.PlayActionEffect(first, owner, 0.35f);
            manager.PlayActionEffect(first, owner, 0.35f);
            manager.DeleteEffect(first, 0.35f);
            check(first.activeSelf && manager.PendingEffectCount == 1 && manager.ActiveActionEffectCount == 1,
                    "Duplicate action and generic returns retain exactly one lifetime owner");
            // Runs one check per particle system in the effect.
            foreach (var particle in first.GetComponentsInChildren<ParticleSystem>(true))
                check(particle.main.stopAction == ParticleSystemStopAction.None,
                        "Pooled particle stop action cannot destroy or disable the reusable instance");
            // A short real-time wait gives the particle systems frames in which to emit.
            yield return new WaitForSeconds(0.05f);
            bool emitted = false;
            foreach (var particle in first.GetComponentsInChildren<ParticleSystem>(true))
                emitted |= particle.particleCount > 0;
            check(emitted, "First leased original muzzle effect emits real particles");
            float deadline = Time.realtimeSinceStartup + 2f;
            // The lease lasts 0.35 seconds; the loop ends when it expires or after two seconds.
            while (manager.IsActionEffectPending(first) && Time.realtimeSinceStartup < deadline)
                yield return null;
            check(first != null && !first.activeSelf && manager.IsEffectPooled(first) &&
                            manager.PendingEffectCount == 0,
                    "Original action lifetime returns the same object to the pool instead of destroying it");
            var reused = manager.CreateActionEffect("cannon_release01");
            reused.transform.position = pose;
            reused.transform.SetParent(second.transform, true);
            manager.PlayActionEffect(reused, second, 2f);
            check(first == reused && manager.CreatedEffectCount == created,
                    "Second muzzle attack reuses the exact prewarmed object without Instantiate");
            // Releasing the first owner must leave the lease now held by the second owner
            // untouched.
            manager.ReleaseActionEffects(owner);
            check(reused.activeSelf && manager.IsActionEffectPending(reused),
                    "A prior owner cannot release an effect already leased by another unit");
            yield return new WaitForSeconds(0.05f);
            emitted = false;
            foreach (var particle in reused.GetComponentsInChildren<ParticleSystem>(true))
                emitted |= particle.particleCount > 0;
            check(emitted, "Second leased original muzzle effect restarts real particles");
            // Enabling and then deactivating the owner's object triggers the owner's disable path;
            // right after that, the lease must still be pending and still parented.
            second.enabled = true;
            secondRoot.SetActive(false);
            check(manager.IsActionEffectPending(reused) && reused.transform.IsChildOf(second.transform),
                    "Owner disable queues the exact lease without reparenting inside Unity lifecycle callbacks");
            deadline = Time.realtimeSinceStartup + 2f;
            while (manager.IsActionEffectPending(reused) && Time.realtimeSinceStartup < deadline)
                yield return null;
            check(reused != null && !reused.activeSelf && manager.IsEffectPooled(reused) &&
                            manager.PendingEffectCount == 0 && !reused.transform.IsChildOf(second.transform),
                    "Next-frame owner cleanup detaches and returns the attached visual exactly once");
            // Destroying the owner after it was disabled and then releasing it again must leave
            // exactly one pooled object.
            UnityEngine.Object.Destroy(secondRoot);
            yield return null;
            manager.ReleaseActionEffects(second);
            check(reused != null && manager.PooledEffectCount == 1 && manager.PendingEffectCount == 0,
                    "Destroy after disable does not double return or destroy a pooled effect");
            // Three rounds with a zero lifetime; two frames per round are expected to be enough
            // for the object to return to the pool.
            for (int cycle = 0; cycle < 3; ++cycle)
            {
                var next = manager.CreateActionEffect("cannon_release01");
                next.transform.position = pose;
                manager.PlayActionEffect(next, owner, 0f);
                yield return null;
                yield return null;
                check(first == next && manager.IsEffectPooled(next) && manager.PendingEffectCount == 0,
                        "Repeated attack lifetime has stable instance count and no leftover return callbacks");
            }
            // This owner stays enabled and holds the effect as a child, so destroying the owner
            // destroys the effect with it; the pool keeps only the original object.
            directRoot = new GameObject("ActionEffectDirectDestroyQA");
            var direct = directRoot.AddComponent<unit>();
            resourceField.SetValue(direct, manager);
            var doomed = manager.CreateActionEffect("cannon_release02");
            doomed.transform.SetParent(direct.transform, false);
            manager.PlayActionEffect(doomed, direct, 5f);
            UnityEngine.Object.Destroy(directRoot);
            deadline = Time.realtimeSinceStartup + 2f;
            while ((doomed != null || manager.PendingEffectCount != 0) &&
                            Time.realtimeSinceStartup < deadline)
                yield return null;
            check(doomed == null && manager.PendingEffectCount == 0 &&
                            manager.ActiveActionEffectCount == 0 && manager.PooledEffectCount == 1,
                    "Direct owner destruction clears the destroyed child lease without reparenting or pooling a null object");
            manager.ReleaseActionEffects(direct);
            yield return null;
            check(manager.PendingEffectCount == 0 && manager.PooledEffectCount == 1,
                    "Repeated destroyed-owner notification cannot reclaim any later lease");
            // After ClearEffect and one frame, the pooled object is destroyed and compares equal
            // to null.
            manager.ClearEffect();
            yield return null;
            check(first == null && manager.PooledEffectCount == 0 && manager.PendingEffectCount == 0,
                    "Scene effect cleanup releases the retained object and every lifetime entry");
        }
        finally
        {
            // Runs again after the normal path as well, so cleanup does not depend on reaching the
            // last step.
            manager.ClearEffect();
            UnityEngine.Object.Destroy(root);
            UnityEngine.Object.Destroy(ownerRoot);
            if (secondRoot != null)
                UnityEngine.Object.Destroy(secondRoot);
            if (directRoot != null)
                UnityEngine.Object.Destroy(directRoot);
        }
    }
}
