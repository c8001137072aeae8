/*
 * Runs a first-person player: each frame it reads keyboard and mouse, moves a CharacterController,
 * and passes attacks and abilities to the attached AWCombatant. It also owns several IMGUI menus:
 * options, map, match mode, and a three-step movement, species and class picker. Update and OnGUI
 * test the menu flags in the same priority order, so only one menu takes input and draws per
 * frame. On a first spawn, Awake opens the picker with time paused; ConfirmClass writes the choice
 * into AWTeam through ApplySelection and resumes time. When an AWKreedz object exists, movement
 * switches to the separate model in MoveKreedz and the class picker never opens.
 */
using System;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public sealed class AWPlayer : MonoBehaviour
{
    private CharacterController controller;
    /// <summary>
    /// Camera pitch in degrees, built up from mouse Y and held within ±85 before it is written to
    /// the view's local rotation.
    /// </summary>
    private float pitch;
    /// <summary>
    /// Vertical speed in units per second for walking and kreedz movement; gravity adds to it each
    /// frame, and it is reset to -1 while grounded to keep a small downward push.
    /// </summary>
    private float vertical;
    /// <summary>
    /// Knockback velocity, for example from ApplyRocketImpulse; it is added to every non-kreedz
    /// move and decays toward zero by 10 units/s each second.
    /// </summary>
    private Vector3 externalVelocity;
    private Transform view;
    private AWCombatant combatant;
    private AWMapRules mapRules;
    private AWKreedz kreedz;
    /// <summary>
    /// Horizontal velocity used only in kreedz mode, where it is eased toward the input instead of
    /// set directly.
    /// </summary>
    private Vector3 climbVelocity;

    internal bool IsKreedz { get { return kreedz != null; } }
    internal float KreedzSpeed { get { return climbVelocity.magnitude; } }
    internal bool KreedzGrounded { get { return controller.isGrounded; } }
    public float moveSpeed = 6f; public float lookSpeed = 2f; public float jumpHeight = 1.2f;
    /// <summary>
    /// chooseMovement and chooseClass pick the picker step: movement when chooseMovement is set,
    /// species when both are clear, class when chooseClass is set. firstChoice marks the forced
    /// first pick, which cannot be backed out of.
    /// </summary>
    bool classMenu; bool chooseClass; bool chooseMovement = true; bool firstChoice; bool air;
    bool modeMenu;
    /// <summary>
    /// settingsIndex walks the four option rows 0..3 that ApplyOption and DrawOptions index.
    /// </summary>
    bool options; int settingsIndex;
    bool mapMenu; int selectedSpecies; int selectedClass; int selectedMode; int selectedMap;
    /// <summary>
    /// A kreedz menu counts as open too, so the cursor is freed for it and OnGUI raises GUI.depth.
    /// </summary>
    public bool InMenu { get { return classMenu || mapMenu || modeMenu || options || (kreedz != null && kreedz.InMenu); } }

    /// <summary>
    /// Indexed by class slot 0–6, with four preview lines per class; row 7 replaces slot 1 for Ants
    /// in DrawPortraitSelection.
    /// </summary>
    static readonly string[][] abilityPreviews =
    {
        new[] {"Biss · greift Gegner vor dir an","Biss · wiederholt den Hauptangriff","Stachelstoß · trifft einen nahen Gegner","Sturmsprung · springt nach vorn"},
        new[] {"Biss · greift Gegner vor dir an","Frontpanzerung · schützt dich kurz","Panzerung · senkt erlittenen Schaden","Sturmsprung · springt nach vorn"},
        new[] {"Biss · greift Gegner vor dir an","Heilung · heilt ein Ziel in Reichweite","Heilimpuls · heilt ein nahes Ziel stärker","Nektarwelle · heilt Verbündete in der Nähe"},
        new[] {"Biss · greift Gegner vor dir an","Frontpanzerung · schützt dich kurz","Schildwall · schützt Verbündete in der Nähe","Gruppenschild · längerer Schutz mit größerer Reichweite"},
        new[] {"Rakete · die Explosion kann dich hochschleudern","Rakete · wiederholt den Hauptangriff","Aufwärtsschub · springt vorwärts und nach oben","Raketensprung · stößt dich steil nach oben"},
        new[] {"Siedegranate · explodiert beim Aufprall","Streuwurf · wirft drei Granaten im Fächer","Sprengsprung · wirft dich hoch und trifft Gegner","Sturmsprung · springt nach vorn"},
        new[] {"Mistkugel · schleudert die Kugel auf Gegner","Kugelstoß · stößt Gegner vor dir zurück","Ansturm · beschleunigt nach vorn","Sturmsprung · springt nach vorn"},
        new[] {"Biss · greift Gegner vor dir an","Verschanzen · blockiert den Weg und schützt Verbündete","Kopframme · stößt Gegner zurück, solange du verschanzt bist","Sturmsprung · springt nach vorn, solange du beweglich bist"}
    };

    void Awake()
    {
        controller = GetComponent<CharacterController>();
        var camera = GetComponentInChildren<Camera>();
        if (camera != null)
        {
            view = camera.transform;

            // Keep the camera at the same height while preventing it from slipping over the
            // edge of the lateral capsule when the player moves straight ahead.
            float maxOffset = controller.height * 0.5f - controller.radius * 0.55f;
            Vector3 center = controller.center;
            Vector3 local = transform.InverseTransformPoint(view.position);
            local.y = Mathf.Clamp(local.y, center.y - maxOffset, center.y + maxOffset);
            view.position = transform.TransformPoint(new Vector3(center.x, local.y, center.z));
            camera.nearClipPlane = 0.055f;
        }
        combatant = GetComponent<AWCombatant>();
        // Update uses combatant without a null check, so one is added if the prefab has none.
        if (!combatant) combatant = gameObject.AddComponent<AWCombatant>();
        mapRules = FindAnyObjectByType<AWMapRules>();
        kreedz = FindAnyObjectByType<AWKreedz>();
        // Headless batch runs and kreedz maps skip the forced pick; otherwise time stays frozen
        // until ConfirmClass sets it back to 1.
        firstChoice = !Application.isBatchMode && kreedz == null; classMenu = firstChoice;
        if (firstChoice) Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Start()
    {
        // AWTeam must be on the same object, since it is used here without a null check.
        AWTeam team = GetComponent<AWTeam>();
        int species = team.species;
        air = AWClassCatalog.Flies(species, AWClassCatalog.Slot(team));
        // If no species fits the current movement kind, the other kind is used so the picker never
        // starts on an empty list.
        if (SpeciesFor(air).Length == 0) air = !air;
        selectedSpecies = mapRules != null && !mapRules.AllowsSpecies(species) ? mapRules.NextAllowed(species, 1) : species;
    }

    bool RoyalSelection { get { return AWCampaign.Current != null && AWCampaign.Current.RoyalEconomy; } }

    /// <summary>
    /// Under the royal economy the list is only the species at index team - 1, whatever the flying
    /// flag; for example, team 2 gives {1}. Otherwise a species must be allowed by the map rules
    /// and match the movement kind.
    /// </summary>
    int[] SpeciesFor(bool flying)
    {
        return Enumerable.Range(0, AWClassCatalog.Species.Length)
            .Where(i => RoyalSelection ? i == GetComponent<AWTeam>().team - 1 : (mapRules == null || mapRules.AllowsSpecies(i)) && AWClassCatalog.FliesSpecies(i) == flying)
            .ToArray();
    }

    /// <summary>
    /// Dung beetles get slots 0–6 and others 0–5; royal Termites lose slot 1, giving {0,2,3,4,5}.
    /// Slot 0 always stays, so the result is never empty.
    /// </summary>
    int[] Slots() => Enumerable.Range(0, selectedSpecies == (int)WormSpecies.DungBeetle ? 7 : 6)
        .Where(slot => !RoyalSelection || selectedSpecies != AWSpecies.Termites || slot != 1).ToArray();

    /// <summary>
    /// Steps around the list with wraparound; adding list.Length keeps the sum nonnegative for -1.
    /// Example: list {0,3,5}, selected 5, direction 1 gives (2+1+3)%3 = 0, so species 0.
    /// </summary>
    void SelectSpecies(int direction)
    {
        int[] list = SpeciesFor(air);
        if (list.Length > 0) selectedSpecies = list[(Array.IndexOf(list, selectedSpecies) + direction + list.Length) % list.Length];
    }

    /// <summary>
    /// A movement kind with no available species is ignored, so air keeps its old value.
    /// </summary>
    void SelectMovement(bool flying) { if (SpeciesFor(flying).Length > 0) air = flying; }

    /// <summary>
    /// Advances to the species step and snaps selectedSpecies into the list if the last value is
    /// not offered there.
    /// </summary>
    void OpenFactions()
    {
        int[] list = SpeciesFor(air);
        if (list.Length == 0) return;
        if (!list.Contains(selectedSpecies)) selectedSpecies = list[0];
        chooseMovement = false;
    }

    /// <summary>
    /// Always resets to the first slot, so a class from an earlier species is not carried over.
    /// </summary>
    void OpenClasses() { chooseClass = true; selectedClass = Slots()[0]; }

    void ConfirmClass()
    {
        ApplySelection(GetComponent<AWTeam>());
        // Time is resumed only after the forced first pick; a pick reopened with F3 never paused
        // it.
        if (firstChoice) Time.timeScale = 1f;
        firstChoice = classMenu = chooseClass = false;
    }

    /// <summary>
    /// Keeps a destroyed player from leaving the game at timeScale 0.
    /// </summary>
    void OnDestroy() { if (firstChoice || options) Time.timeScale = 1f; }

    void Update()
    {
        // Escape comes first and returns, so the options menu can open or close from any state,
        // including the forced pick.
        if (Input.GetKeyDown(KeyCode.Escape)) { ToggleOptions(); return; }
        if (options)
        {
            // Adding 3 and taking mod 4 steps back one row with wraparound, for example 0 to 3.
            if (Input.GetKeyDown(KeyCode.UpArrow)) settingsIndex = (settingsIndex + 3) % 4;
            if (Input.GetKeyDown(KeyCode.DownArrow)) settingsIndex = (settingsIndex + 1) % 4;
            if (Input.GetKeyDown(KeyCode.Return)) ApplyOption(settingsIndex);
            return;
        }
        AWTeam team = GetComponent<AWTeam>();
        // F3 reopens the picker at the movement step, preset from the current species and class;
        // it is unavailable during the forced pick and on kreedz maps.
        if (team != null && kreedz == null && !firstChoice && Input.GetKeyDown(KeyCode.F3))
        {
            modeMenu = mapMenu = false;
            classMenu = !classMenu; chooseClass = false; chooseMovement = true; selectedSpecies = team.species;
            air = AWClassCatalog.Flies(team.species, AWClassCatalog.Slot(team));
            if (SpeciesFor(air).Length == 0) air = !air;
        }
        if (!firstChoice && Input.GetKeyDown(KeyCode.F1))
        {
            modeMenu = !modeMenu; classMenu = false; mapMenu = false;
            AWMatchMode currentMode = FindAnyObjectByType<AWMatchMode>();
            // Max(0, …) turns a mode missing from the list (-1) into the first entry.
            if (currentMode != null) selectedMode = Mathf.Max(0, Array.IndexOf(AWExpeditionMaps.SelectableModes, currentMode.mode));
        }
        // F4 preselects the map whose scene id matches the current scene, or the first map if none
        // matches.
        if (!firstChoice && Input.GetKeyDown(KeyCode.F4)) { mapMenu = !mapMenu; classMenu = false; modeMenu = false; selectedMap = Mathf.Max(0, Array.IndexOf(AWExpeditionMaps.SceneIds, gameObject.scene.name)); }
        // Cursor state is set again every frame from InMenu, so any open menu frees it and closing
        // all menus locks it.
        bool menuOpen = InMenu; Cursor.visible = menuOpen; Cursor.lockState = menuOpen ? CursorLockMode.None : CursorLockMode.Locked;
        if (mapMenu)
        {
            var maps = AWExpeditionMaps.SceneIds;
            if (Input.GetKeyDown(KeyCode.LeftArrow)) selectedMap = (selectedMap + maps.Length - 1) % maps.Length;
            if (Input.GetKeyDown(KeyCode.RightArrow)) selectedMap = (selectedMap + 1) % maps.Length;
            // With no AWMatchMode in the scene, Enter only closes the menu.
            if (Input.GetKeyDown(KeyCode.Return)) { mapMenu = false; FindAnyObjectByType<AWMatchMode>()?.BeginMap(maps[selectedMap]); }
            if (Input.GetKeyDown(KeyCode.Backspace)) mapMenu = false;
            return;
        }
        if (modeMenu)
        {
            var mode = FindAnyObjectByType<AWMatchMode>(); int count = AWExpeditionMaps.ModeLabels.Length;
            if (Input.GetKeyDown(KeyCode.LeftArrow)) selectedMode = (selectedMode + count - 1) % count;
            if (Input.GetKeyDown(KeyCode.RightArrow)) selectedMode = (selectedMode + 1) % count;
            // Without an AWMatchMode, Enter does nothing and the menu stays open.
            if (mode != null && Input.GetKeyDown(KeyCode.Return)) { modeMenu = false; mode.BeginMode(AWExpeditionMaps.SelectableModes[selectedMode]); }
            if (Input.GetKeyDown(KeyCode.Backspace)) modeMenu = false;
            return;
        }
        if (classMenu)
        {
            // Backspace or 0 steps back one level: class to species, species to movement, and the
            // movement step closes the menu unless this is the forced pick.
            if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Alpha0))
            {
                if (chooseClass) chooseClass = false;
                else if (!chooseMovement) chooseMovement = true;
                else if (!firstChoice) classMenu = false;
                return;
            }
            if (chooseMovement)
            {
                // 1 and 2 pick ground or air and advance to species in one press.
                if (Input.GetKeyDown(KeyCode.Alpha1) && SpeciesFor(false).Length > 0)
                {
                    SelectMovement(false); OpenFactions();
                    return;
                }
                if (Input.GetKeyDown(KeyCode.Alpha2) && SpeciesFor(true).Length > 0)
                {
                    SelectMovement(true); OpenFactions();
                    return;
                }
                if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow)) SelectMovement(false);
                if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow)) SelectMovement(true);
                if (Input.GetKeyDown(KeyCode.Return)) OpenFactions();
            }
            else if (!chooseClass)
            {
                int[] factions = SpeciesFor(air);
                // Number keys pick a species by its position in the shown list and go straight to
                // the class step.
                int number = NumberChoice(factions.Length);
                if (number >= 0) { selectedSpecies = factions[number]; OpenClasses(); return; }
                if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow)) SelectSpecies(-1);
                if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow)) SelectSpecies(1);
                if (Input.GetKeyDown(KeyCode.Return)) OpenClasses();
            }
            else
            {
                int[] slots = Slots(); int number = NumberChoice(slots.Length);
                if (number >= 0) { selectedClass = slots[number]; return; }
                // Example: slots {0,2,3,4,5} with class 0 selected; Up gives slots[(0+4)%5] = 5.
                int index = Array.IndexOf(slots, selectedClass);
                if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.LeftArrow)) selectedClass = slots[(index + slots.Length - 1) % slots.Length];
                if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.RightArrow)) selectedClass = slots[(index + 1) % slots.Length];
                if (Input.GetKeyDown(KeyCode.Return)) ConfirmClass();
            }
            return;
        }
        if (kreedz != null && kreedz.InMenu) return;
        // Gameplay input stops for a dead combatant, a missing camera, or when the campaign
        // reports it handles this combatant's input.
        if (view == null || !combatant.IsAlive || (AWCampaign.Current != null && AWCampaign.Current.InputFor(combatant))) return;

        float x = Input.GetAxis("Mouse X") * lookSpeed, y = Input.GetAxis("Mouse Y") * lookSpeed;
        // Only the yaw is blocked while Immobile; pitch still follows the mouse.
        if (!combatant.Immobile) transform.Rotate(0f, x, 0f); pitch = Mathf.Clamp(pitch - y, -85f, 85f); view.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        Vector3 input = transform.right * Input.GetAxisRaw("Horizontal") + transform.forward * Input.GetAxisRaw("Vertical");
        // Clamped only above length 1, so diagonals are not faster while partial axis input keeps
        // its size.
        if (input.sqrMagnitude > 1f) input.Normalize();
        // Kreedz mode returns here, so roots, flight, attacks and ability keys are not processed
        // there.
        if (kreedz != null) { MoveKreedz(input); return; }
        // A root or immobility also clears knockback and vertical speed, so the player cannot
        // drift or fall on.
        if (combatant.Immobile || Time.time < combatant.RootUntil) { input = Vector3.zero; externalVelocity = Vector3.zero; vertical = 0f; }

        if (AWClassCatalog.Flies(team.species, AWClassCatalog.Slot(team)))
        {
            // Space climbs and LeftControl descends, at moveSpeed in either direction.
            float r = (Input.GetKey(KeyCode.Space) ? 1f : 0f) - (Input.GetKey(KeyCode.LeftControl) ? 1f : 0f);
            // Off flight maps, above y = 15 climbing is cut to zero while descending is still
            // allowed.
            if (mapRules == null || !mapRules.IsFlightMap) if (transform.position.y > 15f) r = Mathf.Min(0f, r);
            // Horizontal speed is multiplied by the expedition and worker factors and cut to 70%
            // while carrying.
            controller.Move((input * moveSpeed * combatant.ExpeditionSpeed * AWWorkers.SpeedFactor(combatant) * (combatant.Carrying ? 0.7f : 1f) + Vector3.up * r * moveSpeed + externalVelocity) * Time.deltaTime);
        }
        else
        {
            // Holding LeftControl shrinks the capsule to 0.48 as a crouch.
            controller.height = Input.GetKey(KeyCode.LeftControl) ? 0.48f : 0.78f;
            if (controller.isGrounded && vertical < 0f) vertical = -1f;
            // v = sqrt(2gh): with gravity -9.81 and jumpHeight 1.2, this gives sqrt(23.544), about
            // 4.85 units/s.
            if (!combatant.Immobile && controller.isGrounded && Input.GetButtonDown("Jump")) vertical = Mathf.Sqrt(jumpHeight * -2f * Physics.gravity.y);
            vertical += Physics.gravity.y * Time.deltaTime;
            controller.Move((input * moveSpeed * combatant.ExpeditionSpeed * AWWorkers.SpeedFactor(combatant) * (combatant.Carrying ? 0.7f : 1f) + Vector3.up * vertical + externalVelocity) * Time.deltaTime);
        }
        // Example: a knockback of 8 units/s fades out in 0.8 s.
        externalVelocity = Vector3.MoveTowards(externalVelocity, Vector3.zero, 10f * Time.deltaTime);

        if (Input.GetMouseButtonDown(0))
        {
            // While the cursor is free, the first click only locks it again and does not attack.
            if (Cursor.lockState != CursorLockMode.Locked) Cursor.lockState = CursorLockMode.Locked;
            else combatant.TryAttack(view);
        }
        if (Input.GetMouseButtonDown(1) && Cursor.lockState == CursorLockMode.Locked) combatant.TrySecondaryAttack(view);
        if (Input.GetKeyDown(KeyCode.F)) FindAnyObjectByType<AWMatchMode>()?.Interact(this);
        if (Input.GetKeyDown(KeyCode.LeftShift) && Cursor.lockState == CursorLockMode.Locked) combatant.UseAbility();
        if (Input.GetKeyDown(KeyCode.E) && Cursor.lockState == CursorLockMode.Locked) combatant.UseAbility2(view);
        if (Input.GetKeyDown(KeyCode.Q) && Cursor.lockState == CursorLockMode.Locked) combatant.ActivateUltimate();
    }

    void MoveKreedz(Vector3 input)
    {
        float step = Time.deltaTime; bool grounded = controller.isGrounded;
        // Grounded, velocity moves toward input × 6.4 at 49 units/s²; airborne, it moves at 12 and
        // only while a key is held, so releasing keys in the air keeps momentum.
        if (grounded || input.sqrMagnitude > .001f) climbVelocity = Vector3.MoveTowards(climbVelocity, input * 6.4f, (grounded ? 49f : 12f) * step);
        if (grounded && vertical < 0) vertical = -1f;
        // Kreedz jumps use a fixed 5.8 units/s, independent of jumpHeight.
        if (grounded && Input.GetButtonDown("Jump")) vertical = 5.8f;
        vertical += Physics.gravity.y * step;
        controller.Move((climbVelocity + Vector3.up * vertical) * step);
    }
    /// <summary>
    /// The controller is disabled around the position write so the teleport takes effect, and all
    /// momentum is cleared so the player arrives at rest.
    /// </summary>
    internal void TeleportKreedz(Vector3 at) { controller.enabled = false; transform.position = at; controller.enabled = true; climbVelocity = Vector3.zero; vertical = 0f; }
    /// <summary>
    /// Relies on Alpha1..Alpha9 being consecutive KeyCodes; lists longer than nine can be reached
    /// only with the arrow keys.
    /// </summary>
    static int NumberChoice(int count) { for (int i = 0; i < Mathf.Min(count, 9); i++) if (Input.GetKeyDown(KeyCode.Alpha1 + i)) return i; return -1; }
    /// <summary>
    /// Species index + 1 is passed to the visual builder, and the shield-tank flag is always
    /// cleared.
    /// </summary>
    void SetRole(AWTeam team, string role, float speed)
    {
        team.role = role; team.shieldTank = false; moveSpeed = speed * AWClassCatalog.Speed(team.species);
        AWAntVisualRef reference = GetComponent<AWAntVisualRef>();
        AWAntVisual.Build(gameObject, team.species + 1, role, reference ? reference.modelPrefab : null);
    }
    void SetSpecies(AWTeam team, int species)
    {
        // Royal economy forces the team's own species; otherwise a disallowed choice is replaced
        // by the next allowed species after the current one.
        if (RoyalSelection) species = team.team - 1;
        else if (mapRules != null && !mapRules.AllowsSpecies(species)) species = mapRules.NextAllowed(team.species, 1);
        team.species = species;
        // Speed comes from the current role. Example: Rocket gives 4.8 times the species factor.
        // ApplySelection then sets the new role, which sets moveSpeed again.
        moveSpeed = (team.shieldTank ? 4.5f : team.role == "Rocket" ? 4.8f : team.role == "Grenade" ? 4.4f : team.role == "Tank" ? 4.5f : team.role == "Support" ? 5.5f : 6f) * AWClassCatalog.Speed(team.species);
        AWAntVisualRef reference = GetComponent<AWAntVisualRef>();
        AWAntVisual.Build(gameObject, team.species + 1, team.role, reference ? reference.modelPrefab : null);
        combatant.RefreshFaction();
    }
    void SetShieldTank(AWTeam team) { team.role = "Tank"; team.shieldTank = true; moveSpeed = 4.5f * AWClassCatalog.Speed(team.species); AWAntVisualRef reference = GetComponent<AWAntVisualRef>(); AWAntVisual.Build(gameObject, team.species + 1, "Tank", reference ? reference.modelPrefab : null); combatant.RefreshFaction(); }
    /// <summary>
    /// Rocket and grenade classes reuse the Damage visual while keeping their own role name.
    /// </summary>
    void SetRocketClass(AWTeam team) { team.role = "Rocket"; team.shieldTank = false; moveSpeed = 4.8f * AWClassCatalog.Speed(team.species); AWAntVisualRef reference = GetComponent<AWAntVisualRef>(); AWAntVisual.Build(gameObject, team.species + 1, "Damage", reference ? reference.modelPrefab : null); }
    void SetGrenadeClass(AWTeam team) { team.role = "Grenade"; team.shieldTank = false; moveSpeed = 4.4f * AWClassCatalog.Speed(team.species); AWAntVisualRef reference = GetComponent<AWAntVisualRef>(); AWAntVisual.Build(gameObject, team.species + 1, "Damage", reference ? reference.modelPrefab : null); }
    /// <summary>
    /// An upward impulse also raises vertical speed to at least 55% of its y. Example: y = 10 lifts
    /// vertical to 5.5 if it is lower. Flying movement ignores vertical and uses only the
    /// externalVelocity part.
    /// </summary>
    public void ApplyRocketImpulse(Vector3 impulse) { externalVelocity += impulse; if (impulse.y > 0) vertical = Mathf.Max(vertical, impulse.y * .55f); }

    /// <summary>
    /// Order matters: the combatant is dropped from the colony round, the species is set before the
    /// class so the class speed wins, and the faction is refreshed last.
    /// </summary>
    void ApplySelection(AWTeam team)
    {
        AWColonyRound.Current?.Drop(combatant);
        // The dung beetle flag is set only by slot 6 of the dung beetle species.
        team.dungBeetle = selectedSpecies == (int)WormSpecies.DungBeetle && selectedClass == 6;
        SetSpecies(team, selectedSpecies);
        switch (selectedClass)
        {
            case 0: SetRole(team, "Damage", 6f); break;
            case 1: team.shieldTank = false; SetRole(team, "Tank", 4.5f); break;
            case 2: SetRole(team, "Support", 5.5f); break;
            case 3: SetShieldTank(team); break;
            case 4: SetRocketClass(team); break;
            case 5: SetGrenadeClass(team); break;
            case 6: SetRole(team, "Tank", 4.2f); break;
        }
        combatant.RefreshFaction();
    }

    void ToggleOptions()
    {
        options = !options;
        settingsIndex = 0;
        // Time stays frozen on close while the forced first pick is still open.
        Time.timeScale = firstChoice || options ? 0f : 1f;
        Cursor.visible = InMenu;
        Cursor.lockState = InMenu ? CursorLockMode.None : CursorLockMode.Locked;
    }

    void ApplyOption(int index)
    {
        // Row 0 resumes, 1 picks English, 2 picks German, 3 quits.
        if (index == 0) ToggleOptions();
        else if (index == 3) Application.Quit();
        else AWText.German = index == 2;
    }

    void DrawOptions()
    {
        AWUi.Begin();
        Rect dialog = AWUi.Dialog("Optionen", 340f, 266f, "Pfeile oder Maus · Enter bestätigen");
        string[] labels = { "Fortsetzen", "English", "Deutsch", "Spiel beenden" };
        for (int i = 0; i < labels.Length; i++)
        {
            // The check mark shows next to whichever language is active.
            string suffix = i == 1 && !AWText.German || i == 2 && AWText.German ? "  ✓" : "";
            if (AWUi.RowButton(new Rect(dialog.x + 20f, dialog.y + 58f + i * 39, dialog.width - 40f, 33f), AWText.T(labels[i]) + suffix, settingsIndex == i)) ApplyOption(i);
        }
        AWUi.End();
    }

    void OnGUI()
    {
        // Raises the GUI above other OnGUI drawers while a menu is open.
        if (InMenu) GUI.depth = -100;
        if (options) { DrawOptions(); return; }
        if (mapMenu)
        {
            AWUi.Begin();
            Rect box = AWUi.Dialog("Kartenwahl", 520f, 236f, "Pfeiltasten wählen · Enter laden · Rücktaste schließen");
            AWUi.Fill(new Rect(box.x + 20, box.y + 62, box.width - 40, 44), new Color(.42f,.39f,.26f,.97f));
            AWUi.Text(new Rect(box.x + 20, box.y + 62, box.width - 40, 44), "‹   " + AWText.T(AWExpeditionMaps.Labels[selectedMap]) + "   ›", 19, AWUi.Gold, TextAnchor.MiddleCenter, true);
            AWUi.Text(new Rect(box.x + 20, box.y + 116, box.width - 40, 24), AWText.T(AWExpeditionMaps.Descriptions[selectedMap]), 14, AWUi.Bright, TextAnchor.MiddleCenter, false);
            AWUi.Text(new Rect(box.x + 20, box.y + 146, box.width - 40, 20), (selectedMap + 1) + " / " + AWExpeditionMaps.Labels.Length, 12, AWUi.Dim, TextAnchor.MiddleCenter, false);
            AWUi.End();
            return;
        }
        if (modeMenu)
        {
            // Rows shrink to fit the screen. Example: H = 400 with 10 modes gives min(33, 21) =
            // 21.
            var labels = AWExpeditionMaps.ModeLabels; AWUi.Begin(); float row = Mathf.Min(33f, (AWUi.H - 190f) / labels.Length);
            var r = AWUi.Dialog("Spielmodus", 460f, 112f + labels.Length * row, "Pfeile wählen · Enter starten · Rücktaste schließen");
            for (int i = 0; i < labels.Length; i++) AWUi.RowButton(new Rect(r.x + 20f, r.y + 56f + i * row, r.width - 40f, row - 5f), labels[i], selectedMode == i);
            AWUi.End(); return;
        }
        if (!classMenu)
        {
            // Show a compact off-screen indicator for the current objective.
            var mode = FindAnyObjectByType<AWMatchMode>();
            Transform objective = mode != null ? mode.ObjectiveFor(this) : null; Camera cam = Camera.main;
            if (objective != null && cam != null)
            {
                Vector3 s = cam.WorldToScreenPoint(objective.position);
                // Screen y from WorldToScreenPoint counts up from the bottom, so it is flipped to
                // GUI's top-down direction.
                Vector2 center = new Vector2(Screen.width * .5f, Screen.height * .5f), dir = new Vector2(s.x - center.x, center.y - s.y);
                // A target behind the camera is mirrored by the projection, so its direction is
                // reversed. The arrow shows only then or when the target falls inside the
                // 48/96/148-pixel screen margins.
                bool behind = s.z <= 0f; if (behind) dir = -dir; if (behind || s.x < 48f || s.x > Screen.width - 48 || s.y < 96f || s.y > Screen.height - 148)
                {
                    if (dir.sqrMagnitude < .001f) dir = Vector2.up; dir.Normalize();
                    // The arrow is placed where the direction meets an inner rectangle. Example:
                    // 1920×1080 and dir (1,0) give sx = 902 and a huge sy, so the arrow sits 902
                    // px right of center.
                    float sx = (Screen.width*.5f-58f)/Mathf.Max(Mathf.Abs(dir.x),.001f), sy = (Screen.height*.5f-148f)/Mathf.Max(Mathf.Abs(dir.y),.001f);
                    // atan2(x, -y) turns the upward glyph toward dir; for example, dir (1,0) gives
                    // 90°.
                    Vector2 p = center + dir * Mathf.Min(sx,sy); Matrix4x4 old=GUI.matrix; GUIUtility.RotateAroundPivot(Mathf.Atan2(dir.x,-dir.y)*Mathf.Rad2Deg,p);
                    GUIStyle arrow = new GUIStyle(GUI.skin.label){alignment=TextAnchor.MiddleCenter,fontSize=32,fontStyle=FontStyle.Bold}; arrow.normal.textColor=new Color(.35f,.88f,.96f); AWText.Label(new Rect(p.x-24,p.y-24,48,48),"▲",arrow);
                    GUI.matrix=old; GUIStyle label=new GUIStyle(GUI.skin.label){alignment=TextAnchor.MiddleCenter,fontSize=13,fontStyle=FontStyle.Bold}; label.normal.textColor=Color.white; AWText.Label(new Rect(p.x-60,p.y+22,120,22),"ZIEL · "+Vector3.Distance(transform.position,objective.position).ToString("0"),label);
                }
            }
        }
        if (!classMenu) return;
        DrawSelection();
    }

    void DrawSelection()
    {
        // The movement step draws two cards here; the species and class steps use the scaled
        // portrait layout.
        if (!chooseMovement) { DrawPortraitSelection(); return; }
        float screenWidth = Screen.width, screenHeight = Screen.height;
        // Example: 1920×1080 gives min(1651.2, 1857.6), so the scene is 1651.2 px wide.
        float sceneWidth = Mathf.Min(screenWidth * .86f, screenHeight * 1.72f);
        float left = (screenWidth - sceneWidth) * .5f;
        float gap = Mathf.Clamp(screenWidth * .018f, 8f, 24f);
        float cardWidth = (sceneWidth - gap) * .5f;
        AWPortraitCards.Begin("Fortbewegung wählen", "Ant Wars", screenWidth, screenHeight, left);
        var walkCard = new Rect(left, screenHeight * .23f, cardWidth, screenHeight * .59f);
        var flyCard = new Rect(walkCard.xMax + gap, walkCard.y, cardWidth, walkCard.height);
        bool walk = AWPortraitCards.MovementButton(walkCard, false, SpeciesFor(false).Length > 0, !air);
        bool fly = AWPortraitCards.MovementButton(flyCard, true, SpeciesFor(true).Length > 0, air);
        if (walk || fly) { SelectMovement(fly); OpenFactions(); }
        AWPortraitCards.Footer("Pfeile oder Maus · Enter weiter", screenWidth, screenHeight);
    }

    void DrawPortraitSelection()
    {
        // Example: 1920×1080 gives min(1.71, 1.59) = 1.59, clamped to 1.4, so layout runs in a
        // 1371×771 virtual space.
        float scale = Mathf.Clamp(Mathf.Min(Screen.width / 1120f, Screen.height / 680f), .5f, 1.4f);
        float width = Screen.width / scale, height = Screen.height / scale;
        float sceneWidth = Mathf.Min(width - 62f, 1210f), left = (width - sceneWidth) * .5f;
        Rect sceneRect = new Rect(left, height * .20f, sceneWidth, height * .70f);
        Matrix4x4 old = GUI.matrix;
        // All layout below is in virtual units through this matrix, and the matrix is restored at
        // the end.
        GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f)) * old;
        if (!chooseClass)
        {
            Color accent = air ? new Color(.35f,.71f,1f) : new Color(.66f,.78f,.39f);
            AWPortraitCards.Begin("Volk auswählen", air ? "LUFT" : "BODEN", width, height, left);
            int[] species = SpeciesFor(air);
            for (int i = 0; i < species.Length; i++)
            {
                int face = species[i];
                if (AWPortraitCards.Button(AWPortraitCards.CardRect(sceneRect, i, species.Length, 5), AWPortraitCards.FactionId(face), AWClassCatalog.SpeciesName(face), accent, face == selectedSpecies, i + 1))
                { selectedSpecies = face; OpenClasses(); break; }
            }
            AWPortraitCards.Footer("Pfeile oder Maus · Enter weiter · Rücktaste zurück", width, height);
        }
        else
        {
            AWPortraitCards.Begin("Klasse auswählen", AWClassCatalog.SpeciesName(selectedSpecies), width, height, left);
            var leftColumn = new Rect(sceneRect.x, sceneRect.y, sceneRect.width * .59f, sceneRect.height);
            int[] slots = Slots(); int hovered = selectedClass;
            Vector2 mouse = Event.current.mousePosition;
            for (int i = 0; i < slots.Length; i++)
            {
                int slot = slots[i]; Rect card = AWPortraitCards.CardRect(leftColumn, i, slots.Length, 3);
                // The detail panel previews the hovered card and falls back to the selected class.
                if (card.Contains(mouse)) hovered = slot;
                if (AWPortraitCards.Button(card, AWPortraitCards.ClassId(selectedSpecies, slot), ClassLabel(slot), ClassAccent(slot), slot == selectedClass, i + 1, ClassGlyph(slot)))
                { selectedClass = slot; hovered = slot; break; }
            }
            float detailLeft = leftColumn.xMax + 21f;
            Rect detail = new Rect(detailLeft, leftColumn.y, width - left - detailLeft, leftColumn.height);
            string role = hovered == 1 || hovered == 6 ? "Tank" : hovered == 2 ? "Unterstützung" : hovered == 3 ? "Schildtank" : hovered == 4 ? "Raketenwerfer" : hovered == 5 ? "Granatwerfer" : "Schaden";
            // Ants use preview row 7 in place of their slot 1 previews.
            AWPortraitCards.Detail(detail, AWPortraitCards.ClassId(selectedSpecies, hovered), ClassLabel(hovered), role, air ? "Fliegt" : "Boden", ClassAccent(hovered), abilityPreviews[hovered == 1 && selectedSpecies == AWSpecies.Ants ? 7 : hovered]);
            // The Spielen button confirms like Enter, applying the hovered-over selection already
            // stored in selectedClass.
            if (AWUi.RowButton(new Rect(detail.x, detail.yMax - 36f, detail.width, 36f), "Spielen", true)) ConfirmClass();
            AWPortraitCards.Footer("Pfeile oder Maus · Enter spielen · Rücktaste zurück", width, height);
        }
        GUI.matrix = old;
    }

    /// <summary>
    /// Slot 6 has a fixed label; the others ask the catalog for the species-specific class name.
    /// </summary>
    string ClassLabel(int slot)
    {
        switch (slot)
        {
            case 1: return AWClassCatalog.ClassName(selectedSpecies, "Tank");
            case 2: return AWClassCatalog.ClassName(selectedSpecies, "Support");
            case 3: return AWClassCatalog.ShieldTankName(selectedSpecies);
            case 4: return AWClassCatalog.ClassName(selectedSpecies, "Rocket");
            case 5: return AWClassCatalog.ClassName(selectedSpecies, "Grenade");
            case 6: return "Mistkäfer";
            default: return AWClassCatalog.ClassName(selectedSpecies, "Damage");
        }
    }
    /// <summary>
    /// Both tank slots and the dung beetle slot share the shield glyph and the blue accent below.
    /// </summary>
    static AWUi.Glyph ClassGlyph(int slot) { switch (slot) { case 1: case 3: case 6: return AWUi.Glyph.Shield; case 2: return AWUi.Glyph.Heal; default: return AWUi.Glyph.Target; } }
    static Color ClassAccent(int slot) { switch (slot) { case 1: case 3: case 6: return new Color(.42f,.72f,1f); case 2: return new Color(.48f,.94f,.55f); case 5: return new Color(.98f,.74f,.35f); default: return new Color(.98f,.49f,.30f); } }
}
