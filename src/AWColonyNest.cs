/*
 * Tracks the health of a colony structure, passes incoming damage through the active campaign,
 * hides the structure when its health reaches zero and restores it on reset. It also draws a
 * health label over every kind except workers.
 */
using System.Linq;
using UnityEngine;

public sealed class AWColonyNest : MonoBehaviour
{
    public int team = 1;
    public float health = 1200, capacity = 1200;
    public enum Kind { Nest, Queen, Worker, Transport }
    public Kind kind;
    public Vector3 spawn;
    public float buildLeft;
    Collider[] disabled;
    public bool IsDestroyed => health <= 0f;
    public void TakeDamage(float amount, AWCombatant source = null)
    {
        // Destroyed targets and zero or negative amounts are ignored, so NestHit fires only for
        // hits that land.
        if (health <= 0f || amount <= 0f) return;
        var campaign = AWCampaign.Current;
        // Under royal economy rules the nest takes no damage once the round has a winner;
        // otherwise the campaign may rescale the amount first.
        if (campaign && campaign.RoyalEconomy && AWColonyRound.Current.Winner != 0) return;
        if (campaign) amount = campaign.DamageToNest(this, amount, source);
        health = Mathf.Max(0f, health - amount);
        campaign?.NestHit(this);
        if (health > 0f) return;
        // Destruction hides renderers and disables colliders instead of deactivating the object.
        // The colliders it disables are kept, so that ResetTarget enables just those again.
        foreach (var r in GetComponentsInChildren<Renderer>()) r.enabled = false;
        disabled = GetComponentsInChildren<Collider>().Where(c => c.enabled).ToArray();
        foreach (var c in disabled) c.enabled = false;
    }
    public void ResetTarget()
    {
        health = capacity;
        foreach (var r in GetComponentsInChildren<Renderer>())
            if (r.transform != transform) r.enabled = true;
        // disabled is null until the first destruction, and colliders destroyed in the meantime
        // are skipped.
        if (disabled != null) foreach (var c in disabled) if (c) c.enabled = true;
    }
    void OnGUI()
    {
        if (health <= 0f || !Camera.main || kind == Kind.Worker) return;
        var p = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * 2f);
        // A positive z means the point lies in front of the camera; y is flipped because GUI
        // rectangles count from the top of the screen.
        if (p.z > 0)
            AWText.Label(new Rect(p.x - 80, Screen.height - p.y, 160, 20),
                $"Kolonie {team} · {AWText.T(kind == Kind.Queen ? "Königin" : kind == Kind.Transport ? "Transportgang" : "Nest")} {health:0}");
    }
}
