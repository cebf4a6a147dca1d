/*
 * Moves a temporary ingredient sprite through chained tweens, where each stage starts the next
 * from its OnComplete callback and the chain ends by destroying the object. One chain hops to a
 * mixer slot and hands it the holder's ingredient. Another bursts out and returns to a holder,
 * raising its count by one. A third bursts toward a mix position. DestroyImmediate kills the
 * transform's tweens before destroying, so pending callbacks don't fire.
 */
using DG.Tweening;
using TelneRen.Utils;
using UnityEngine;

namespace Gallanix.LabSystem
{

    public class FlyingIngredient : MonoBehaviour
    {
        public IngredientHolder IngredientHolder { get; set; }

        private float animationTime = 0.25f;

        public void MoveToSlot(MixerSlot slot)
        {
            // The hop target is the slot's x plus up to ±0.1, y halfway between here and the slot,
            // and z unchanged; starting at y 0 with the slot at y 2, it lands at y 1.
            Vector3 explodeDestination = new Vector3(slot.transform.position.x + Random.Range(-0.1f,0.1f), (transform.position.y + slot.transform.position.y) / 2, transform.position.z);
            transform.DOMove(explodeDestination, animationTime + Random.Range(0f, 0.05f)).SetEase(Ease.InOutSine).OnComplete(() => { MoveToSlot_Step2(slot); });
        }

        public void MoveToSlot_Step2(MixerSlot slot)
        {
            transform.DOMove(slot.transform.position, animationTime + Random.Range(0f, 0.05f)).SetEase(Ease.InOutSine).OnComplete(() => { MoveToSlot_End(slot); });
        }

        private void MoveToSlot_End(MixerSlot slot)
        {
            // IngredientHolder must be set before MoveToSlot, because it is read only here, on
            // arrival.
            slot.GetComponent<MixerSlot>().AddIngredient(IngredientHolder.GetIngredientData());
            Destroy(gameObject);
        }

        //Viene del ingredient holder
        public void ExplodeAndMoveToHolder(IngredientHolder holder)
        {
            transform.DOMove(transform.position + VectorTools.RandomXYInsideCircle(0.5f), 0.4f + Random.Range(0f,0.15f)).SetEase(Ease.OutCirc).OnComplete(() => { MoveToIngredientHolder(holder); });
        }

        public void MoveToIngredientHolder(IngredientHolder holder)
        {
            transform.DOMove(holder.transform.position, animationTime + Random.Range(0f, 0.25f)).SetEase(Ease.InOutSine).OnComplete(() => { MoveToIngredientHolder_Step2(holder); });
        }
        
        private void MoveToIngredientHolder_Step2(IngredientHolder holder)
        {
            Debug.Log("Connect this with inventory");
            // The Counter setter also refreshes the holder's label and dimming.
            holder.Counter++;            
            Destroy(gameObject);
        }

        public void ExplodeMoveToMix(Vector3 mixPosition, float explodeDuration, float moveDuration)
        {
            // The burst offset is 0.1 to 0.25 to the right and ±0.2 vertically.
            transform.DOMove(transform.position + new Vector3(Random.Range(0.1f, 0.25f), Random.Range(-0.2f, 0.2f), 0f), explodeDuration).SetEase(Ease.OutCirc).OnComplete(() => { MoveToMix(mixPosition, moveDuration); });
        }

        public void MoveToMix(Vector3 mixPosition, float duration)
        {
            transform.DOMove(mixPosition, duration).SetEase(Ease.InQuad).OnComplete(MoveToMix_Step2);
        }

        public void MoveToMix_Step2()
        {
            Destroy(gameObject);
        }

        public void DestroyImmediate()
        {
            DOTween.Kill(transform);
            Destroy(gameObject);
        }
    }
}
