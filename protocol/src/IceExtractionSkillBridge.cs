/*
 * Forwards skill-preparation requests to the running IceExtractionGame, doing nothing when none
 * exists.
 */
using UnityEngine;

public sealed class IceExtractionSkillBridge : MonoBehaviour {
    public void OpenSkillPreparation(string itemId) { if (IceExtractionGame.Instance!=null) IceExtractionGame.Instance.OpenSkillPreparation(itemId); }
}
