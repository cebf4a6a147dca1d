/*
 * Drives a tongue attack that aims at the nearest of a list of candidate objects. Other code feeds
 * the list through AddTarget and RemoveTarget. Every frame, Update counts down the attack cooldown
 * and picks the nearest live candidate again. When the cooldown is spent, Attack aims the rotation
 * holder at that target, restarts the tongue animation, resets the cooldown and plays the clip.
 * The tongue is shown only by stretching its local x scale from 0 to maxDistance and back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelneRen.Utils;

namespace Gallanix.PlatformSystem
{
    public class TongueWeapon : OptimizedGameObject
    {
        /// <summary>
        /// Cooldown in seconds, copied into attackRateTimer by each successful Attack; with 0.5,
        /// further attacks are refused until Update has subtracted 0.5 seconds of frame time.
        /// </summary>
        public float attackRate;
        public float maxDistance;
        public AudioClip attackClip;
        public GameObject weaponRotationHolder;
        /// <summary>
        /// Kept at an x scale of 0 outside an attack; AttackCoroutine stretches only that axis.
        /// </summary>
        public GameObject tongue;
        public Damager damager;

        protected bool CanAttack
        {
            get
            {
                return attackRateTimer <= 0;
            }
        }

        private List<GameObject> targetList;
        private GameObject closestTarget;
        /// <summary>
        /// Distance to closestTarget, or float.MaxValue when there is none, so the first live
        /// candidate compared always wins.
        /// </summary>
        private float closestDistance;
        private float tempDistance;
        /// <summary>
        /// Seconds left before Attack is allowed again; UpdateAttackRate keeps it at 0 or above.
        /// </summary>
        private float attackRateTimer;

        // Start is called before the first frame update
        void Start()
        {
            targetList = new List<GameObject>();
            closestDistance = float.MaxValue;
            // Starts the tongue collapsed so nothing shows before the first attack.
            tongue.transform.localScale = new Vector3(0, 1, 1);
        }

        // Update is called once per frame
        void Update()
        {
            UpdateAttackRate();
            UpdateTargets();
        }

        private void OnDrawGizmosSelected()
        {
            if (closestTarget != null)
                Debug.DrawRay(transform.position, (closestTarget.transform.position - transform.position).normalized * 10, Color.red);
        }

        private void UpdateAttackRate()
        {
            if (attackRateTimer > 0)
            {
                attackRateTimer -= Time.deltaTime;
                // Clamps an overshoot, such as 0.01 minus a 0.016 frame, to exactly 0.
                if (attackRateTimer <= 0)
                {
                    attackRateTimer = 0;
                }
            }
        }

        private void UpdateTargets()
        {
            if (targetList.Count > 0)
            {
                // The chosen target may have moved, so its distance is refreshed first; otherwise
                // an old, shorter value would keep it chosen.
                if (closestTarget != null)
                    closestDistance = Vector3.Distance(transform.position, closestTarget.transform.position);
                // Walks backwards so that RemoveAt does not shift an unvisited entry into an index
                // that has already been passed.
                for (int i = targetList.Count - 1; i >= 0; i--)
                {
                    // Destroyed or deactivated entries are dropped; if the chosen one goes, the
                    // choice resets so a later entry in the same pass can replace it.
                    if (targetList[i] == null || !targetList[i].activeInHierarchy)
                    {
                        if(targetList[i] == closestTarget)
                        {
                            closestTarget = null;
                            closestDistance = float.MaxValue;
                        }
                        targetList.RemoveAt(i);
                    }
                    else if (targetList[i] != closestTarget)
                    {
                        tempDistance = Vector3.Distance(transform.position, targetList[i].transform.position);
                        // Strict less-than keeps the current target on a tie.
                        if (tempDistance < closestDistance)
                        {
                            closestDistance = tempDistance;
                            closestTarget = targetList[i];
                        }
                    }
                }
            }
        }

        private void RotateToNearestTarget()
        {
            if(closestTarget != null)
            {
                // LookAt turns the holder's forward axis toward the target's position.
                weaponRotationHolder.transform.LookAt(closestTarget.transform);
            }
            else
            {
                // With no target, the holder falls back to a fixed local rotation.
                weaponRotationHolder.transform.localEulerAngles = new Vector3(0, 90, 0);
            }
        }

        public void AddTarget(GameObject newTarget)
        {
            // Appended without a duplicate check.
            targetList.Add(newTarget);
        }

        public void RemoveTarget(GameObject target)
        {
            if (targetList.Contains(target))
            {
                // Clearing the choice lets UpdateTargets pick the nearest remaining entry on the
                // next frame.
                if (target == closestTarget)
                {
                    closestTarget = null;
                    closestDistance = float.MaxValue;
                }

                targetList.Remove(target);
            }
        }

        public void Attack()
        {
            if (CanAttack)
            {
                RotateToNearestTarget();
                // Cancels a running tongue animation so the new one starts from zero length.
                StopAllCoroutines();
                StartCoroutine(AttackCoroutine(0.0625f, 0.25f));
                attackRateTimer = attackRate;
                if (CachedAudioSource != null)
                {
                    CachedAudioSource.clip = attackClip;
                    CachedAudioSource.Play();
                }
            }
        }

        private IEnumerator AttackCoroutine(float inDuration, float outDuration)
        {
            float t = 0;

            while (t <= inDuration)
            {
                // Example: with inDuration 0.0625 and t at 0.03125, the x scale is half of
                // maxDistance.
                tongue.transform.localScale = new Vector3(t / inDuration * maxDistance, 1, 1);
                yield return null;
                t += Time.deltaTime;
            }

            t = 0;

            while (t <= outDuration)
            {
                // Retraction mirrors extension, going from maxDistance toward 0 over outDuration.
                tongue.transform.localScale = new Vector3((1 - t / outDuration) * maxDistance, 1, 1);
                yield return null;
                t += Time.deltaTime;
            }

            // Frame time can push t past the duration before the last scale is written, so the
            // tongue is set back to exactly zero length.
            tongue.transform.localScale = new Vector3(0, 1, 1);
        }
    }
}
