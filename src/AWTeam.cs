/*
 * Holds a combatant's team, species and role settings and derives display names from them.
 */
using UnityEngine;
using UnityEngine.Serialization;

public sealed class AWTeam : MonoBehaviour
{
	public int colony;
	[FormerlySerializedAs("team")] public int speciesTeam = 1;
	public string role = "Damage";
	public bool shieldTank;
	public bool dungBeetle;
	/// <summary>
	/// A positive colony overrides speciesTeam; the setter writes only speciesTeam.
	/// </summary>
	public int team { get => colony > 0 ? colony : speciesTeam; set => speciesTeam = value; }
	public int species { get => speciesTeam - 1; set => speciesTeam = Mathf.Clamp(value + 1, 1, 15); }
	public string FactionName => AWClassCatalog.SpeciesName(species);
	public string ClassName => dungBeetle && species == (int)WormSpecies.DungBeetle ? "Mistkäfer" : shieldTank ? AWClassCatalog.ShieldTankName(species) : AWClassCatalog.ClassName(species, role);
}
