/*
 * Animates a generated insect each frame. The head tilts down 70° while the parent tank is
 * entrenched. Speed is measured from the position change and drives a gait phase that swings the
 * legs, while the wings flap on their own clock.
 */
using System.Linq;
using UnityEngine;

/// <summary>Adds natural running motion to generated insect models.</summary>
public sealed class AWInsectMotion:MonoBehaviour{
    private Transform[] legs,wings;private Transform head;private Vector3 last;private float phase;
    /// <summary>
    /// Parts are found by name once, so children added later are not animated. HeadPivot must be a
    /// direct child.
    /// </summary>
    private void Start(){legs=GetComponentsInChildren<Transform>().Where(t=>t.name.StartsWith("Leg_")).ToArray();wings=GetComponentsInChildren<Transform>().Where(t=>t.name.StartsWith("Wing_")).ToArray();head=transform.Find("HeadPivot");last=transform.position;}
    private void LateUpdate(){
        AWTankMechanics tank=GetComponentInParent<AWTankMechanics>();if(head)head.localRotation=Quaternion.Slerp(head.localRotation,Quaternion.Euler(tank&&tank.Entrenched?70:0,0,0),Time.deltaTime*8);
        // Speed is capped at 10 units/s, and ants and termites step 1.7 times faster.
        float moved=(transform.position-last).magnitude/Mathf.Max(.001f,Time.deltaTime);last=transform.position;AWTeam team=GetComponentInParent<AWTeam>();float speed=team&&(team.species==AWSpecies.Ants||team.species==AWSpecies.Termites)?1.7f:1;phase+=Time.deltaTime*Mathf.Min(moved,10)*8*speed;
        // Each leg is offset by π from the previous one, so neighbours swing opposite ways. Legs
        // rest when moving under 0.05 units/s.
        for(int i=0;i<legs.Length;i++) legs[i].localRotation=Quaternion.Euler(moved>.05f?Mathf.Sin(phase+i*Mathf.PI)*22:0,0,moved>.05f?Mathf.Cos(phase+i*Mathf.PI)*9:0);
        for(int i=0;i<wings.Length;i++) wings[i].localRotation=Quaternion.Euler(0,0,Mathf.Sin(Time.time*65)*(i<2?1:-1)*35);
    }
}
