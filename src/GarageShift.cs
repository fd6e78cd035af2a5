/*
 * Runs one garage shift of a rental-business game. Awake loads or creates a Season and keeps it in
 * State. Each Update then advances the clock, steers any drive in progress, finds the work spot
 * next to the walker, lays out the HUD, reads touch or mouse input and moves the walker. Player
 * actions such as Interact, Book, ShowCue and the inspection calls change the Season, then call
 * Save. Save writes the state to a desktop store or a PlayerPrefs slot and refreshes the depot
 * objects. SyncProduction copies the active booking onto the venue scene, the crew actor and the
 * home staff, and focus and pause events mark the shift away and resume it later.
 */
using System;
using System.Linq;
using UnityEngine;

namespace EventRental
{
    /// <summary>
    /// Holds the scene references set in the inspector together with the runtime state of the
    /// shift. State is assigned in Awake, and most members read it, so it has to exist before any
    /// of them run.
    /// </summary>
    public sealed class GarageShift : MonoBehaviour
    {
        public Transform venue, crewActor;
        /// <summary>
        /// SiteTarget needs at least four entries here. Index 3 is where the show and the first
        /// strike step take place, and indices 0 to 2 follow the setup operations.
        /// </summary>
        public Transform[] siteStops;
        public GameObject[] venueParts;
        /// <summary>
        /// SyncProduction switches these only when there are exactly three, one for each Specialty
        /// value.
        /// </summary>
        public GameObject[] fleetBodies, scenery;
        public GameObject concertSinger, storyteller, projectedFilm;
        public Light[] showLights;
        AudioSource liveMusic;
        /// <summary>
        /// Remembers whether the venue scene is active, so the walker is moved between garage and
        /// venue only when that changes.
        /// </summary>
        bool atVenue;
        /// <summary>
        /// The production step last applied to the scene. A new step resets cruise, may close the
        /// mixing panel and saves.
        /// </summary>
        ProductionStep visibleStep;
        public CharacterController walker;
        public Transform body, leftLeg, rightLeg, cargo, van, traffic, tailLift;
        public GameObject cartFrame, extraCase;
        public PickupBay pickup;
        public Camera overview;
        public Font interfaceFont;
        /// <summary>
        /// stops[4] is the loading dock, and stops 1 to 3 are the short shelves for item kinds 0 to
        /// 2. FindSpot maps stop i to a WorkSpot, and HomeWorkers needs at least nine stops.
        /// </summary>
        public Transform[] stops, stockDisplays;
        public GameObject starterGarage, deepGarage;
        /// <summary>
        /// longShelves holds three sections per item kind, so ShelfPoint needs nine of them.
        /// homeStaff holds one worker per role.
        /// </summary>
        public Transform[] longShelves, longStock, homeStaff;
        GarageHud hud;
        AudioSource inspectionAudio, ringtone;
        Booking draftForCall;
        SeasonStore desktopStore;
        /// <summary>
        /// cameraArm is the camera's offset from the walker's spawn point, captured once in Awake
        /// and reused every frame.
        /// </summary>
        Vector3 vanPark, roadStart, cameraArm, spawn;
        Quaternion vanFacing;
        float wheelTime, stride;
        /// <summary>
        /// stickStart is where the virtual stick was pressed, stickValue its current deflection,
        /// and tapStart where a possible button tap began.
        /// </summary>
        Vector2 stickStart, stickValue, tapStart;
        /// <summary>
        /// suspended mirrors OnApplicationPause, and mouseDown tracks whether the mouse is acting
        /// as pointer -2.
        /// </summary>
        bool mouseDown, suspended;
        float autosaveTimer;
        /// <summary>
        /// PlayerPrefs key of the save slot. The same key with ".previous" added holds the backup
        /// copy.
        /// </summary>
        const string Slot = "Kadeverhuur.Garage.v1";
        bool skipClockFrame;
        const string OrientationKey = "Kadeverhuur.Schermstand";
        /// <summary>
        /// Index into orientationLabels: 0 rotates freely, 1 locks portrait and 2 locks landscape,
        /// as ApplyOrientation reads it.
        /// </summary>
        int orientationMode;
        /// <summary>
        /// A negative value means no van departure is animating. From zero upward it counts the
        /// departure time.
        /// </summary>
        float tripTime = -1f;
        /// <summary>
        /// -1 means the slot is free. Touches use their finger id and the mouse uses -2.
        /// </summary>
        int stickFinger = -1, tapFinger = -1;
        bool hasFocus = true;
        /// <summary>
        /// Starts far from any clock minute, so the first LightShift call always updates the sun.
        /// </summary>
        float lastLightMinute = -10f;
        /// <summary>
        /// Indexed by Operations during setup, so Operations must stay between 0 and 2 in that
        /// step.
        /// </summary>
        static readonly string[] setup = { "Leg het podium", "Sluit de PA aan", "Richt de spots" };
        static readonly string[] orientationLabels = { "Automatisch", "Staand", "Liggend" };
        public bool Cruise { get; private set; }

        /// <summary>
        /// The stop is chosen from the step. During Setup it is the stop numbered by Operations.
        /// During Show it is stop 3. In any other step it is stop 3 while Operations is 0 and stop
        /// 0 after that. For example, Strike with Operations 1 gives stop 0. The method returns
        /// null when the job is off site or fewer than four stops are set.
        /// </summary>
        public Transform SiteTarget(Booking job)
        {
            if (!job.OnSite || siteStops == null || siteStops.Length < 4) return null;
            var point = job.Production == ProductionStep.Setup ? job.Operations
                : job.Production == ProductionStep.Show || job.Operations == 0 ? 3 : 0;
            return siteStops[point];
        }

        /// <summary>
        /// Builds the task label for the job's current step. During setup, three cases replace the
        /// default setup text: the encore concert's second step, the second step for specialty 1
        /// and the third step for specialty 2.
        /// </summary>
        public string TaskName(Booking job)
        {
            switch (job.Production)
            {
                case ProductionStep.Setup:
                    if (job.ConcertEncore && job.Operations == 1) return "Test de spreekmicrofoon";
                    if (job.Specialty == 1 && job.Operations == 1) return "Koppel de draadloze microfoon";
                    if (job.Specialty == 2 && job.Operations == 2) return "Stel de projector scherp";
                    return setup[job.Operations];
                case ProductionStep.Show: return State.BetweenShows(job) ? "Volgende speeldag" : "Bedien de mengtafel";
                case ProductionStep.Strike: return job.Operations == 0 ? "Koppel de regie los" : "Pak de podiumset in";
                case ProductionStep.Unloading: return job.ReturnInHand ? "Terug naar het rek" : "Los een case";
                default: return job.Driving ? "Rijd naar " + (job.Production == ProductionStep.Outbound ? job.Place : "de garage")
                                            : "Verzamel de cases";
            }
        }

        /// <summary>
        /// The lane stays between 0 and 2, so offset +1 from lane 2 leaves it at 2. The method does
        /// nothing while paused, when no drive is active or when staff are doing the job.
        /// </summary>
        public void SetLane(int offset)
        {
            var job = State.ActiveProduction;
            if (job != null && job.Driving && !State.ClockPaused && !State.Staffed(job))
                job.RoadLane = Mathf.Clamp(job.RoadLane + offset, 0, 2);
        }

        public void ToggleCruise()
        {
            if (!State.ClockPaused) Cruise = !Cruise;
        }

        /// <summary>
        /// Steering is read only while the player drives the van themselves on the street view with
        /// the app focused. Each cruising frame adds deltaTime times ClockRate times (2.4 - 0.15 ×
        /// Transport) to the drive, so Transport 2 moves at factor 2.1. Walking is blocked while
        /// driving, which keeps the shared A/D keys from also moving the walker.
        /// </summary>
        void UpdateProduction()
        {
            var job = State.ActiveProduction;
            bool steering = job != null && job.Driving && Panel == ShiftPanel.Street && !suspended && hasFocus
                && !State.ClockPaused && !State.Staffed(job);
            if (steering)
            {
                if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A)) SetLane(-1);
                if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D)) SetLane(1);
                if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow)) ToggleCruise();
                if (Cruise) State.Drive(job, Time.deltaTime * State.ClockRate * (2.4f - job.Transport * .15f),
                    job.RoadLane);
            }
            SyncProduction();
        }

        /// <summary>
        /// Runs every frame from UpdateProduction, and also right after actions that change a
        /// booking. The walker teleport and pointer reset happen only when the job moves to or from
        /// the site.
        /// </summary>
        void SyncProduction()
        {
            var job = State.ActiveProduction;
            var step = job == null ? ProductionStep.None : job.Production;
            bool site = job != null && job.OnSite;
            if (site != atVenue && venue)
            {
                atVenue = site;
                venue.gameObject.SetActive(site);
                if (site && scenery != null && scenery.Length == 3)
                {
                    for (int i = 0; i < scenery.Length; i++) scenery[i].SetActive(i == job.Specialty);
                    concertSinger.SetActive(job.Specialty == 0 && !job.ConcertEncore);
                    storyteller.SetActive(job.Specialty == 1 || job.ConcertEncore);
                }
                // The CharacterController is disabled around the direct position change, the usual
                // way to teleport it without the controller holding its old position.
                walker.enabled = false;
                walker.transform.position = site
                    ? venue.position + new Vector3(-3.5f, .15f, -1.3f)
                    : stops[4].position - stops[4].forward * .6f + Vector3.up * .12f;
                walker.enabled = true;
                overview.transform.position = walker.transform.position + cameraArm;
                CancelPointers();
            }
            // During Setup, part i appears once Operations is above i, so Operations 2 shows parts
            // 0 and 1. In every later step all three stand. Part 3 shows only while a show day is
            // playing.
            if (site && venueParts != null && venueParts.Length >= 4)
            {
                for (int i = 0; i < 3; i++)
                {
                    bool show = step != ProductionStep.Setup || job.Operations > i;
                    if (venueParts[i].activeSelf != show) venueParts[i].SetActive(show);
                }
                bool playing = step == ProductionStep.Show && !State.BetweenShows(job);
                if (projectedFilm && job.Specialty == 2)
                {
                    bool film = playing && job.Operations >= 2;
                    if (projectedFilm.activeSelf != film) projectedFilm.SetActive(film);
                }
                if (venueParts[3].activeSelf != playing) venueParts[3].SetActive(playing);
                // The lights stay at 0.7 before the third cue. From then on each one pulses
                // between 1.1 and 2.5, offset by its index.
                if (playing && showLights != null)
                    for (int i = 0; i < showLights.Length; i++)
                        showLights[i].intensity = job.Operations < 2 ? .7f
                            : 1.8f + Mathf.Sin(Time.time * 3f + i) * .7f;
            }
            // The synthesized music plays only for a concert without encore, during a show day
            // after the first cue, and while the game is running and focused.
            UpdateLiveMusic(site && job.Specialty == 0 && !job.ConcertEncore && step == ProductionStep.Show
                && !State.BetweenShows(job) && job.Operations > 0 && !State.ClockPaused && hasFocus && !suspended);
            PositionWorker(job);
            HomeWorkers(job);
            // Everything below runs once per step change. Save is skipped while no HUD exists.
            if (step == visibleStep) return;
            visibleStep = step;
            Cruise = false;
            if (Panel == ShiftPanel.Mixing && step != ProductionStep.Show) Show(ShiftPanel.Street);
            if (hud != null) Save();
        }

        /// <summary>
        /// The crew actor is visible only while staff handle a job that is not driving, and never
        /// at the garage during lunch. On site it stands 0.7 units to the right of the current site
        /// target.
        /// </summary>
        void PositionWorker(Booking job)
        {
            if (!crewActor) return;
            bool staffed = job != null && !job.Driving && State.Staffed(job)
                && (!Season.AtGarage(job) || !State.LunchTime);
            if (crewActor.gameObject.activeSelf != staffed) crewActor.gameObject.SetActive(staffed);
            if (!staffed) return;
            Vector3 target;
            if (job.OnSite) target = SiteTarget(job).position + Vector3.right * .7f;
            else
            {
                // While loading, the crew walks to the first kind whose loaded count is below the
                // kit, capped at kind 2. While unloading, it walks to the returned item's shelf.
                int item = job.Production == ProductionStep.Unloading ? job.ReturnItem : 0;
                if (job.Production == ProductionStep.Loading)
                    while (item < 2 && job.Loaded[item] >= job.Kit[item]) item++;
                var dock = stops[4].position + stops[4].right * .6f;
                var shelf = ShelfPoint(item).position;
                // PingPong makes a full dock-to-shelf round trip every six crew minutes. At
                // CrewMinutes 4.5 the phase is 0.5, which puts the actor halfway back. A packed
                // job keeps it at the dock.
                float phase = Mathf.PingPong(job.CrewMinutes / 3f, 1f);
                target = job.Stage == Stage.Packed ? dock : Vector3.Lerp(dock, shelf, phase);
            }
            target.y = .06f;
            var heading = target - crewActor.position;
            heading.y = 0f;
            // The actor turns only when it has moved a noticeable distance, which avoids
            // LookRotation on a zero vector.
            if (heading.sqrMagnitude > .0001f) crewActor.rotation = Quaternion.LookRotation(heading);
            crewActor.position = target;
        }

        /// <summary>
        /// Stops the looping source when music should not play. Otherwise it builds the clip once,
        /// on first use, and starts it if it is idle.
        /// </summary>
        void UpdateLiveMusic(bool playing)
        {
            if (!playing)
            {
                if (liveMusic && liveMusic.isPlaying) liveMusic.Stop();
                return;
            }
            if (!liveMusic)
            {
                int[] notes = { 57, 64, 69, 64, 60, 67, 72, 67, 55, 62, 67, 62, 53, 60, 65, 60 };
                const float step = .42f;
                const int rate = 22050;
                // Sixteen notes of 0.42 s at 22050 Hz give 148176 mono samples, about 6.7 seconds.
                var sample = new float[Mathf.RoundToInt(step * rate * notes.Length)];
                for (int i = 0; i < sample.Length; i++)
                {
                    float time = (float)i / rate;
                    int noteIndex = Mathf.Min((int)(time / step), notes.Length - 1);
                    float local = time - noteIndex * step;
                    // Equal-temperament conversion: note 69 gives 440 Hz and note 57 gives 220 Hz.
                    float hz = 440f * Mathf.Pow(2f, (notes[noteIndex] - 69) / 12f);
                    float phase = 2f * Mathf.PI * hz * local;
                    // Each note fades in over roughly 9 ms and then decays exponentially. A
                    // quieter second harmonic is mixed in.
                    sample[i] = Mathf.Min(1f, local * 110f) * Mathf.Exp(-8f * local)
                        * (.35f * Mathf.Sin(phase) + .12f * Mathf.Sin(2f * phase));
                }
                var clip = AudioClip.Create("Kadeconcert", sample.Length, 1, rate, false);
                clip.SetData(sample, 0);
                liveMusic = gameObject.AddComponent<AudioSource>();
                liveMusic.playOnAwake = false;
                liveMusic.clip = clip;
                liveMusic.loop = true;
                liveMusic.volume = .32f;
            }
            if (!liveMusic.isPlaying) liveMusic.Play();
        }

        /// <summary>
        /// Three kinds of result: null lets Prompt and Interact fall through to the garage
        /// handling, "" claims the input without a label, and any other text is the action label.
        /// Loading returns null so the dock and shelf logic does the packing.
        /// </summary>
        string ProductionPrompt()
        {
            var job = State.ActiveProduction;
            if (job == null || job.Production == ProductionStep.Loading) return null;
            if (job.Driving) return "";
            if (job.OnSite)
            {
                var target = SiteTarget(job);
                // On site, the walker has to be within about 1.87 units of the target, since the
                // squared distance must be under 3.5.
                return target && (walker.transform.position - target.position).sqrMagnitude < 3.5f
                    ? TaskName(job) : "";
            }
            if (job.Production == ProductionStep.Unloading)
            {
                if (!job.ReturnInHand && Near == WorkSpot.Dock) return "Case uitladen";
                // A case in hand must go to the rack of its own kind, which is WorkSpot 2 plus
                // ReturnItem.
                if (job.ReturnInHand && (int)Near == 2 + job.ReturnItem) return "Controleer en berg op";
            }
            return null;
        }

        /// <summary>
        /// Returns true when the input was claimed. An empty prompt or a paused clock claims it
        /// without acting.
        /// </summary>
        bool ProductionInteract()
        {
            var job = State.ActiveProduction;
            if (job == null || job.Production == ProductionStep.Loading) return false;
            var action = ProductionPrompt();
            if (action == null) return false;
            if (action == "" || State.ClockPaused) return true;
            if (job.Production == ProductionStep.Show)
            {
                if (State.BetweenShows(job)) Show(ShiftPanel.CloseDay);
                else Show(ShiftPanel.Mixing);
                return true;
            }
            // The first press at the dock only picks up a returned case. The next press at the
            // right rack runs the production action.
            if (job.Production == ProductionStep.Unloading && !job.ReturnInHand)
            {
                job.ReturnInHand = true;
                Save();
                return true;
            }
            // The damage count is recorded before the action, so a newly found defect can be
            // reported afterward.
            int defectCount = job.DamageCount;
            job.ReturnInHand = false;
            if (State.ProductionAction(job))
            {
                SyncProduction();
                Save();
                if (job.Production == ProductionStep.Complete)
                    Tell(job.Title + (job.OnAccount ? job.InvoiceSentDay > 0 ? " · factuur verstuurd "
                        : " · te factureren " : " afgerond · ") + Season.Money(job.InvoiceAmount)
                        + (job.DamageCount > 0 ? " · " + job.DamageCount + " defect." : "."));
                else if (job.DamageCount > defectCount)
                    Tell("Schade gevonden. Dit artikel ligt bij het gereedschapsbord.");
            }
            return true;
        }

        /// <summary>
        /// A cue counts only when the channel equals the current Operations. With Operations 1,
        /// only channel 1 advances the show. When the show day or the Show step ends, the view goes
        /// back to the street.
        /// </summary>
        public void ShowCue(int channel)
        {
            var job = State.ActiveProduction;
            if (job == null || job.Production != ProductionStep.Show || State.BetweenShows(job) || State.ClockPaused) return;
            if (channel != job.Operations) { Tell("Wacht op de aangegeven cue."); return; }
            if (State.ProductionAction(job))
            {
                if (State.BetweenShows(job) || job.Production != ProductionStep.Show) Show(ShiftPanel.Street);
                SyncProduction();
                Save();
            }
        }

        public Season State { get; private set; }
        public GameUpdates Updates { get; private set; }
        public ShiftPanel Panel { get; private set; }
        public WorkSpot Near { get; private set; }
        public Transform NearbyPoint { get; private set; }
        /// <summary>
        /// The first Booked or Packed job in State.Jobs, so the order of that list decides which
        /// one the garage works on.
        /// </summary>
        public Booking Order => State.Jobs.FirstOrDefault(b => b.Stage == Stage.Booked || b.Stage == Stage.Packed);
        /// <summary>
        /// Carry is the index of the item kind being carried, or -1. Pieces is 1, or 2 when a cart
        /// is used.
        /// </summary>
        public int Carry { get; private set; } = -1;
        public int Pieces { get; private set; }
        public float TestStarted { get; private set; } = -10;
        public string Notice { get; private set; }
        public float NoticeUntil { get; private set; }
        public string SaveWarning { get; private set; }
        public bool CallAnswered { get; private set; }

        /// <summary>
        /// The call is only queued here, on day 1 before the opening call has been made, for an
        /// offer that is not a pickup. UpdateOpeningCall starts it on the next frame.
        /// </summary>
        public void QueueOpeningCall(Booking job)
        {
            if (State.Day == 1 && !State.OpeningCallMade && job.Stage == Stage.Offer && !job.IsPickup)
                draftForCall = job;
        }

        /// <summary>
        /// The queued booking is cleared whether the call starts or not. The ringtone then plays
        /// only while the call rings unanswered in a focused, unsuspended app.
        /// </summary>
        void UpdateOpeningCall()
        {
            if (draftForCall != null)
            {
                if (State.StartOpeningCall(draftForCall) != null)
                {
                    CallAnswered = false;
                    CancelPointers();
                    Save();
                }
                draftForCall = null;
            }
            if (!State.OpeningCallRinging || CallAnswered || !hasFocus || suspended)
            {
                if (ringtone && ringtone.isPlaying) ringtone.Stop();
                return;
            }
            if (!ringtone)
            {
                const int rate = 16000;
                // A two-second clip that holds two 0.23 s beeps, at 0 s and at 0.34 s. Between
                // 0.25 s and 0.34 s beepTime is negative, so that gap stays silent. The samples
                // after the second beep remain zero.
                var sample = new float[rate * 2];
                for (int i = 0; i < sample.Length; i++)
                {
                    float t = (float)i / rate, beepTime = t < .25f ? t : t - .34f;
                    if (beepTime < 0f || beepTime > .23f) continue;
                    // Rises over about 11 ms and falls over the last 29 ms of each beep, which
                    // avoids clicks at the edges.
                    float envelope = Mathf.Clamp01(beepTime * 90f) * Mathf.Clamp01((.23f - beepTime) * 35f);
                    sample[i] = envelope * (.11f * Mathf.Sin(2f * Mathf.PI * 660f * t)
                        + .08f * Mathf.Sin(2f * Mathf.PI * 880f * t));
                }
                ringtone = gameObject.AddComponent<AudioSource>();
                ringtone.playOnAwake = false;
                ringtone.loop = true;
                ringtone.clip = AudioClip.Create("Oproep buurtborrel", sample.Length, 1, rate, false);
                ringtone.clip.SetData(sample, 0);
            }
            if (!ringtone.isPlaying) ringtone.Play();
        }

        /// <summary>
        /// Setting CallAnswered stops the ringtone on the next UpdateOpeningCall.
        /// </summary>
        public void AnswerOpeningCall()
        {
            CallAnswered = true;
            hud.Clear();
        }

        /// <summary>
        /// Booking has to go through AgreeOpeningPickup for the opening pickup job. If it fails,
        /// the call stays open and nothing is saved.
        /// </summary>
        public void FinishOpeningCall(bool book)
        {
            if (book && !State.AgreeOpeningPickup(
                    State.Jobs.FirstOrDefault(j => j.OpeningPickup))) return;
            State.OpeningCallRinging = false;
            CallAnswered = false;
            hud.Clear();
            Save();
            Tell(book ? "Afhaling op het bierviltje. Je offerte staat nog open."
                      : "Je kunt Noor terugbellen via Telefoon.");
        }

        public Transform ShelfPoint(int kind)
        {
            // Without the warehouse, or without all nine long shelf sections, each kind keeps its
            // original shelf stop.
            if (!State.HasWarehouse || longShelves == null || longShelves.Length < 9)
                return stops[kind + 1];
            // Points at the first of the three sections of each kind: kinds 0, 1 and 2 map to
            // sections 0, 3 and 6.
            return longShelves[kind * 3];
        }

        /// <summary>
        /// A paused clock gives the same refusal message as a failed OpenWarehouse.
        /// </summary>
        public void ExpandGarage()
        {
            if (State.ClockPaused || !State.OpenWarehouse())
            {
                Tell("Uitbouw vanaf twee afgeronde klussen en € 850."); return;
            }
            Save();
            Tell("De achterwand is verplaatst. Je hebt drie lange stellingen en drie extra verhuurstukken.");
        }

        /// <summary>
        /// Returns null when no home action applies, so Prompt goes on to production and spot
        /// prompts. HandItem holds the item kind plus one, so 0 means empty hands. WorkSpot values
        /// 2 to 4 are the racks.
        /// </summary>
        string HomePrompt()
        {
            if (atVenue) return null;
            if (State.Eating) return "Lunch in de keuken";
            if (State.HandTask != CareKind.None) return "Werk bekijken";
            switch (Near)
            {
                case WorkSpot.PlanningTable: return "Bekijk het bierviltje";
                case WorkSpot.HomeOffice: return "Aan je bureau";
                case WorkSpot.Kitchen: return "Aan de keukentafel";
                case WorkSpot.RepairBench: return "Gereedschapsbord";
            }
            int item = (int)Near - 2;
            if (State.HandItem > 0)
                return item == State.HandItem - 1 ? "Terugzetten in rek" : "";
            // A loose item can be taken from a rack only while there is no active production and
            // no open order.
            return item >= 0 && item < 3 && State.ActiveProduction == null && Order == null
                ? State.Free(item) <= 0 ? "Rek bekijken" : Season.Items[item] + " meenemen"
                : null;
        }

        /// <summary>
        /// Checks the same cases in the same order as HomePrompt, so the label shown matches the
        /// action taken. Returns false only when nothing at home applies.
        /// </summary>
        bool HomeInteract()
        {
            if (atVenue) return false;
            if (State.Eating) { Show(ShiftPanel.Kitchen); return true; }
            if (State.HandTask != CareKind.None || Near == WorkSpot.RepairBench)
            { Show(ShiftPanel.Repairs); return true; }
            if (Near == WorkSpot.PlanningTable) { hud.OpenAgenda(); return true; }
            if (Near == WorkSpot.HomeOffice) { Show(ShiftPanel.Office); return true; }
            if (Near == WorkSpot.Kitchen) { Show(ShiftPanel.Kitchen); return true; }
            int item = (int)Near - 2;
            if (State.HandItem > 0)
            {
                if (item == State.HandItem - 1 && State.ReturnLooseItem(item))
                { Save(); Tell("Weer terug in het rek."); }
                else Tell("Breng het artikel naar het gereedschapsbord of terug naar het eigen rek.");
                return true;
            }
            if (item < 0 || item >= 3 || Order != null || State.ActiveProduction != null) return false;
            if (State.TakeLooseItem(item)) { Save(); Tell(Season.Items[item] + " meegenomen. Loop naar het gereedschapsbord rechts."); }
            else Tell(State.ClockPaused ? "Hervat de tijd via Instellingen." : "Alle exemplaren zijn gereserveerd of in gebruik.");
            return true;
        }

        /// <summary>
        /// Employees is a bitmask with one bit per role. A hired worker is hidden while they are
        /// the crew on the active job, unless it is lunch. Movement stops while paused, suspended
        /// or unfocused.
        /// </summary>
        void HomeWorkers(Booking job)
        {
            if (homeStaff == null || homeStaff.Length < 3 || stops.Length < 9) return;
            bool visible = Season.AtGarage(job);
            for (int role = 0; role < 3; role++)
            {
                var worker = homeStaff[role];
                bool assigned = visible && (State.Employees & (1 << role)) != 0
                    && (job == null || (int)job.Role != role || State.LunchTime);
                if (worker.gameObject.activeSelf != assigned) worker.gameObject.SetActive(assigned);
                if (!assigned || State.ClockPaused || suspended || !hasFocus) continue;
                Vector3 target;
                if (State.LunchTime)
                    target = role == 0 ? new Vector3(9.68f, 0f, 3.27f)
                        : role == 1 ? new Vector3(10.65f, 0f, 3.27f) : new Vector3(10.14f, 0f, 1.69f);
                else if (State.StaffCare[role] > 0)
                {
                    int id = State.StaffCare[role];
                    // The shelf peg comes from the care id, so id 5 uses peg 1. The worker fetches
                    // at the shelf for the first four minutes and again after the care duration
                    // plus six. In between they stand at stop 0, shifted by -0.48, 0 or +0.48 for
                    // each role.
                    int peg = (id - 1) % 3;
                    float progress = State.StaffProgress[role];
                    if (progress < 4f || progress > Season.CareDuration(Season.StaffCareKind(id)) + 6)
                        target = ShelfPoint(peg).position;
                    else
                        target = stops[0].position + Vector3.forward * ((role - 1) * .48f);
                }
                else target = new Vector3(-4.7f + role * .7f, 0f, 1.95f);
                MoveHomeWorker(worker, target, role);
            }
        }

        /// <summary>
        /// Moves a worker one frame toward the target along fixed corridor waypoints, with x = 3
        /// splitting the inside area from the outside. Each frame picks only the next waypoint from
        /// the current position. When the remaining step is under about 0.09 units, the worker is
        /// placed exactly on the target and posed.
        /// </summary>
        void MoveHomeWorker(Transform actor, Vector3 target, int role)
        {
            var position = actor.position; var waypoint = target;
            bool targetInside = target.x > 3f, wasInside = position.x > 3f;
            if (targetInside)
            {
                if (position.x < 7.72f || position.z < 0f)
                {
                    if (position.x < 1.25f && position.z > .02f) waypoint = new Vector3(position.x, 0f, -.65f);
                    else if (position.x < 7.72f) waypoint = new Vector3(8f, 0f, -.58f);
                    else waypoint = new Vector3(8f, 0f, .68f);
                }
                else if (target.z > 3f && position.z < 3.19f) waypoint = new Vector3(8.72f, 0f, 3.33f);
            }
            else if (wasInside)
            {
                if (position.z > 3.06f && position.x > 8.84f) waypoint = new Vector3(8.7f, 0f, 3.31f);
                else if (position.z > .7f) waypoint = new Vector3(8f, 0f, .42f);
                else if (position.z > -.5f) waypoint = new Vector3(8f, 0f, -.63f);
                else waypoint = new Vector3(-2.3f, 0f, -.62f);
            }
            else
            {
                if (position.z < 0f && position.x > -.32f) waypoint = new Vector3(-2.3f, 0f, -.58f);
                else if (position.z > 4.9f && Mathf.Abs(position.x - target.x) > .33f)
                    waypoint = new Vector3(position.x, 0f, 4.48f);
                else if (target.z > 4.9f && Mathf.Abs(position.x - target.x) > .33f)
                    waypoint = new Vector3(target.x, 0f, 4.4f);
            }
            waypoint.y = position.y = .085f;
            var step = waypoint - position;
            if (step.sqrMagnitude < .008f)
            {
                // At the target, a worker inside faces 0° or 180° depending on target z, with legs
                // at -70° and a lower height. Outside, the worker faces 85°.
                actor.rotation = Quaternion.Euler(0, targetInside ? (target.z > 3f ? 180 : 0) : 85, 0);
                actor.position = new Vector3(target.x, targetInside ? -.08f : .085f, target.z);
                foreach (Transform limb in actor)
                    if (limb.name == "Been")
                        limb.localRotation = Quaternion.Euler(targetInside ? -70 : 0, 0, 0);
                return;
            }
            actor.rotation = Quaternion.LookRotation(step);
            // Speed is 4.2 units per game second, scaled by ClockRate. The two "Been" children
            // swing ±21° in opposite phase, offset by role.
            actor.position = Vector3.MoveTowards(position, waypoint, Time.deltaTime * State.ClockRate * 4.2f);
            int leg = 0;
            foreach (Transform limb in actor)
                if (limb.name == "Been")
                    limb.localRotation = Quaternion.Euler(((leg++ == 0) ? 1 : -1)
                        * Mathf.Sin(Time.time * 10f + role) * 21f, 0, 0);
        }

        /// <summary>
        /// True only when no departure animation runs and the van is shown.
        /// </summary>
        public bool VanParked =>
            tripTime < 0 && van.gameObject.activeSelf;
        public bool OverviewMode { get; private set; }

        public void SwitchCamera() => OverviewMode = !OverviewMode;

        public bool CanChooseOrientation =>
            Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.Android;

        public string OrientationLabel => orientationLabels[orientationMode];

        /// <summary>
        /// All autorotation flags are allowed, so the locked modes choose the orientation directly.
        /// Landscape keeps the right-hand side if the screen is already there and uses the left
        /// otherwise.
        /// </summary>
        void ApplyOrientation()
        {
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
            Screen.orientation = orientationMode == 1
                ? ScreenOrientation.Portrait
                : orientationMode == 2
                    ? (Screen.orientation == ScreenOrientation.LandscapeRight
                        ? ScreenOrientation.LandscapeRight : ScreenOrientation.LandscapeLeft)
                    : ScreenOrientation.AutoRotation;
        }

        /// <summary>
        /// Cycles 0 → 1 → 2 → 0 and stores the choice, so Awake can restore it.
        /// </summary>
        public void CycleOrientation()
        {
            if (!CanChooseOrientation) return;
            orientationMode = (orientationMode + 1) % orientationLabels.Length;
            CancelPointers();
            ApplyOrientation();
            PlayerPrefs.SetInt(OrientationKey, orientationMode);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The order matters here. State must be loaded before Order, Carry and the scene sync are
        /// used, and the HUD must exist before SyncProduction. Windows uses a file store. Other
        /// platforms try the main slot, then the backup, and finally a new season seeded from
        /// TickCount.
        /// </summary>
        void Awake()
        {
            Application.targetFrameRate = 45;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            if (CanChooseOrientation)
            {
                orientationMode = Mathf.Clamp(PlayerPrefs.GetInt(OrientationKey, 0), 0, orientationLabels.Length - 1);
                ApplyOrientation();
            }
            if (Application.platform == RuntimePlatform.WindowsPlayer
                || Application.platform == RuntimePlatform.WindowsEditor)
            {
                desktopStore = SeasonStore.OpenGarage(SeasonStore.WindowsDirectory());
                State = desktopStore.Load();
                SaveWarning = desktopStore.Message;
            }
            else
            {
                State = ReadSlot(Slot) ?? ReadSlot(Slot + ".previous") ?? Season.New(Environment.TickCount);
            }
            State.PrepareWorkshop();
            State.EnsurePickupBoard();
            State.EnterGarageCareer();
            // A clock outside 0 to DayMinutes, or NaN, restarts the day at minute 0.
            if (float.IsNaN(State.WorkMinutes) || State.WorkMinutes < 0f || State.WorkMinutes > Season.DayMinutes) State.WorkMinutes = 0f;
            // A saved carried case is restored only if it belongs to the current booked order and
            // the stored kind is 1 to 3. Pieces are clamped to 1, or to 2 with a cart.
            if (Order != null && Order.Stage == Stage.Booked && Order.Id == State.CarriedForBooking
                && State.CarriedItemPlusOne >= 1 && State.CarriedItemPlusOne <= 3)
            {
                Carry = State.CarriedItemPlusOne - 1;
                Pieces = Mathf.Clamp(State.CarriedPieces, 1, State.HasCart ? 2 : 1);
            }
            hud = new GarageHud(this);
            Updates = gameObject.AddComponent<GameUpdates>();
            // Spawn, van park, traffic start and camera offset come from the scene's initial
            // layout. Restart and StartMorning reset to these values.
            spawn = walker.transform.position; vanPark = van.position; vanFacing = van.rotation;
            roadStart = traffic.position;
            cameraArm = overview.transform.position - spawn;
            Panel = State.Finished ? ShiftPanel.Result : ShiftPanel.Street;
            if (pickup) { pickup.ResetBay(); UpdateBay(0, true); }
            SyncProduction();
            RefreshDepot();
        }

        /// <summary>
        /// Returns null for an empty key, for JSON that JsonUtility rejects with ArgumentException,
        /// and for any state that fails the version, day range or array checks.
        /// </summary>
        Season ReadSlot(string key)
        {
            string raw = PlayerPrefs.GetString(key, "");
            if (string.IsNullOrEmpty(raw)) return null;
            try
            {
                var value = JsonUtility.FromJson<Season>(raw);
                return value == null || value.Version != 1 || value.Day < 1 || value.Day > Season.LastDay
                    || value.Jobs == null || value.Journal == null || value.Stock == null || value.Stock.Length != 3
                    || value.Broken == null || value.Broken.Length != 3 ? null : value;
            }
            catch (ArgumentException) { return null; }
        }

        /// <summary>
        /// Copies the carried case into State first: kind plus one, so 0 means none, the piece
        /// count, and the order id. Save also resets the autosave timer.
        /// </summary>
        public void Save()
        {
            if (hud != null) hud.RefreshAgenda();
            State.CarriedItemPlusOne = Carry + 1;
            State.CarriedPieces = Carry >= 0 ? Pieces : 0;
            State.CarriedForBooking = Carry >= 0 && Order != null ? Order.Id : 0;
            autosaveTimer = 0;
            if (desktopStore != null)
            {
                desktopStore.Save(State);
                SaveWarning = desktopStore.Message;
            }
            else
            {
                try
                {
                    // The current slot is copied to the backup only if it still loads as valid, so
                    // a damaged save never replaces a good backup.
                    string current = PlayerPrefs.GetString(Slot, "");
                    if (!string.IsNullOrEmpty(current) && ReadSlot(Slot) != null)
                        PlayerPrefs.SetString(Slot + ".previous", current);
                    PlayerPrefs.SetString(Slot, JsonUtility.ToJson(State));
                    PlayerPrefs.Save();
                    SaveWarning = "";
                }
                catch (Exception) { SaveWarning = "Je apparaat kon de voortgang niet opslaan."; }
            }
            RefreshDepot();
        }

        /// <summary>
        /// Brings the scene in line with State: the tail lift at rest, which garage model is
        /// active, the cargo on the walker, the rack cases, the van and the fleet body.
        /// </summary>
        void RefreshDepot()
        {
            if (tailLift && tripTime < 0) tailLift.localRotation = Quaternion.Euler(-24f, 0, 0);
            if (starterGarage) starterGarage.SetActive(!State.HasWarehouse);
            if (deepGarage) deepGarage.SetActive(State.HasWarehouse);
            var job = State.ActiveProduction;
            cargo.gameObject.SetActive(State.HandItem > 0 && State.HandTask == CareKind.None
                || Carry >= 0 || job != null && job.ReturnInHand);
            if (cartFrame) cartFrame.SetActive(State.HasCart);
            if (extraCase) extraCase.SetActive(Pieces > 1);
            cargo.localPosition = State.HasCart ? new Vector3(0f, .21f, .65f) : new Vector3(0f, .52f, .35f);
            // Pegs are split evenly over three walls. With 12 pegs, i = 5 is kind 1, peg 1. A peg
            // is shown while its index is below the free stock plus the order's still-unloaded
            // pieces, minus the pieces being carried. Free 2, unloaded 2 and one carried piece
            // show 3.
            var stockPegs = State.HasWarehouse && longStock != null && longStock.Length > 0
                ? longStock : stockDisplays;
            int perWall = stockPegs.Length / 3;
            for (int i = 0; i < stockPegs.Length; i++) // only real spare cases stay in the racks
            {
                int kind = i / perWall, peg = i % perWall;
                var order = Order;
                int removed = order != null && order.Stage == Stage.Booked
                    ? order.Kit[kind] - order.Loaded[kind] : 0;
                int shown = State.Free(kind) + removed - (Carry == kind ? Pieces : 0);
                stockPegs[i].gameObject.SetActive(peg < shown);
            }
            // Without a job, the van stands while trips remain. With a job, it stands only for
            // loading or unloading.
            if (tripTime < 0) van.gameObject.SetActive(
                job == null ? State.Trips < State.Vans : job.Production == ProductionStep.Loading
                    || job.Production == ProductionStep.Unloading);
            if (fleetBodies != null)
                for (int i = 0; i < fleetBodies.Length; i++)
                    fleetBodies[i].SetActive(i == (job == null ? State.SelectedVehicle : job.Transport));
        }

        /// <summary>
        /// Notices use unscaled time, so they last 3.5 seconds even when time is scaled.
        /// </summary>
        public void Tell(string message)
        {
            Notice = message; NoticeUntil = Time.unscaledTime + 3.5f;
        }

        /// <summary>
        /// Drops every pointer slot and zeroes the stick, so a press that began before a panel
        /// change cannot act afterward.
        /// </summary>
        public void CancelPointers()
        {
            stickFinger = tapFinger = -1; stickValue = Vector2.zero; mouseDown = false;
        }

        public void Show(ShiftPanel panel)
        {
            Panel = panel;
            CancelPointers();
            hud.Clear();
        }

        /// <summary>
        /// Works only on the street view. Home actions come first, then production, then the garage
        /// stations in the order below, and the first match ends the call.
        /// </summary>
        public void Interact()
        {
            if (Panel != ShiftPanel.Street) return;
            if (HomeInteract()) return;
            if (ProductionInteract()) return;
            if (Near == WorkSpot.RepairBench) { Show(ShiftPanel.Repairs); return; }
            // A return at the counter has priority unless the player is carrying a case for a
            // pickup order. A return already under inspection reopens without being received
            // again.
            if (Near == WorkSpot.Pickup && ReturnAtCounter != null && (Carry < 0 || Order == null || !Order.IsPickup))
            {
                if (State.ClockPaused) { Tell("Hervat de tijd om de retour aan te nemen."); return; }
                var returned = ReturnAtCounter;
                if (returned.Stage == Stage.Inspection || State.ReceiveReturn(returned))
                {
                    Save();
                    Show(ShiftPanel.Inspection);
                }
                return;
            }
            if (Near == WorkSpot.Pickup && Order == null) { hud.OpenRequests(true); return; }
            if (State.ClockPaused) { Tell("Hervat de tijd om verder te werken."); return; }
            if (Near == WorkSpot.Gate)
            {
                if (State.HasWarehouse) hud.OpenInventory(); else ExpandGarage(); return;
            }
            var job = Order;
            // At the dock with no order and every van used, the dock ends the day.
            if (Near == WorkSpot.Dock && job == null && State.Trips >= State.Vans)
                { Show(ShiftPanel.CloseDay); return; }
            if (job == null) { Tell("Open Mail of Telefoon en neem een aanvraag aan."); return; }
            if ((int)Near >= 2 && (int)Near <= 4)
            {
                int item = (int)Near - 2;
                if (Carry >= 0) Tell("Breng je flightcase eerst naar het laadvlak.");
                else if (job.Stage != Stage.Booked || job.Loaded[item] >= job.Kit[item])
                    Tell("Van dit artikel heb je genoeg voor de opdracht.");
                else
                {
                    Carry = item;
                    // At most the cart's capacity, and never more than is still missing. A kit of
                    // 3 with 2 loaded gives 1 piece even with a cart.
                    Pieces = Math.Min(State.HasCart ? 2 : 1, job.Kit[item] - job.Loaded[item]);
                    Save();
                    string destination = job.IsPickup ? "het afhaalvak" : "het laadvlak";
                    Tell((Pieces > 1 ? "Twee cases op de kar · naar " : "Breng de " + Season.Items[item].ToLowerInvariant() + " naar ")
                        + destination + ".");
                }
                return;
            }
            if (Near != WorkSpot.Dock && Near != WorkSpot.Pickup) return;
            // A pickup order belongs at the counter and a delivery at the dock. Using the wrong
            // station only shows a message.
            if (job.IsPickup != (Near == WorkSpot.Pickup))
            { Tell(job.IsPickup ? "Deze bestelling gaat naar het afhaalvak." : "Deze bestelling gaat naar de verhuurbus."); return; }
            if (!job.IsPickup && !VanParked) { Tell("Wacht tot de volgende bus geparkeerd staat."); return; }
            if (Carry >= 0)
            {
                if (State.Unload(job, Carry, Pieces))
                {
                    Carry = -1;
                    Save();
                    Tell(Pieces > 1 ? "Twee cases ingeladen." : "Flightcase op het laadvlak.");
                }
                return;
            }
            string block = State.Block(job);
            // A packed job that still needs a fuel code opens the agenda before any other block is
            // reported.
            if (State.NeedsFuelCode(job) && job.Stage == Stage.Packed)
            { hud.OpenAgenda(); return; }
            if (block != "") { Tell(block); return; }
            if (job.Stage == Stage.Booked && !job.Loaded.SequenceEqual(job.Kit))
            { Tell("Haal de ontbrekende artikelen uit de rekken."); return; }
            if (!job.IsPickup && tripTime >= 0 && job.Stage == Stage.Packed)
            { Tell("De volgende bus komt zo voorrijden."); return; }
            if (job.IsPickup && job.Stage == Stage.Packed && pickup)
            {
                if (!pickup.AtCounter || pickup.Visitor != job || pickup.Returning)
                {
                    Tell("De afhaalklant is nog niet aan de beurt.");
                    return;
                }
            }
            // Work moves the job to its next stage. Pickups may hand over and let the visitor
            // leave. A job the player drives switches to steering. A job that becomes Away starts
            // the van departure by setting tripTime to 0.
            if (State.Work(job))
            {
                if (job.IsPickup)
                {
                    if (job.Stage == Stage.Away && pickup) pickup.Leave();
                    Save();
                    Tell(job.Stage == Stage.Away
                        ? job.OnAccount ? "Borg ontvangen " + Season.Money(job.DepositReceived) + " · huur op factuur."
                          : job.Client + " betaalt " + Season.Money(job.Fee + job.DepositReceived) + " incl. borg."
                        : "Bestelling klaar voor " + job.Client + ".");
                    return;
                }
                if (job.Driving) { Save(); SyncProduction(); Tell("Kies je rijstrook en geef gas."); return; }
                if (job.Stage == Stage.Away) { tripTime = 0; van.gameObject.SetActive(true); }
                Save();
                Tell(job.Stage == Stage.Away
                    ? "De bus rijdt naar " + job.Place + "."
                    : "Flightcases verzegeld. De bus kan vertrekken.");
            }
        }

        /// <summary>
        /// A minute of 0 or more confirms a scheduled appointment. The default -1 books directly
        /// through Work.
        /// </summary>
        public void Book(Booking b, int minute = -1, bool paper = true)
        {
            if (State.ClockPaused) { Tell("Hervat de tijd om een boeking aan te nemen."); return; }
            if (!(minute >= 0 ? State.ConfirmAppointment(b, minute, paper) : State.Work(b)))
            { Tell("Controleer je offerte en het gekozen tijdslot."); return; }
            Save();
            Show(ShiftPanel.Street);
            Tell(b.Stage == Stage.Scheduled ? b.Title + " staat op dag " + b.WorkDay
                + " om " + Season.ClockText(b.PlannedMinute) + " in je agenda."
                : b.IsPickup ? b.Client + " komt om " + Season.ClockText(b.PickupMinute)
                              + " met " + b.Vehicle.ToString().ToLowerInvariant() + "."
                             : "Boeking binnen. Haal het materiaal uit de rekken.");
        }

        /// <summary>
        /// Non-null only while the visitor at the counter is bringing something back.
        /// </summary>
        public Booking ReturnAtCounter => pickup && pickup.Returning && pickup.AtCounter ? pickup.Visitor : null;

        /// <summary>
        /// Runs one test on the returned item. Item 1 has no sound. Items 0 and 2 load a clip from
        /// Resources, named by item and test result. A missing clip is skipped without a sound.
        /// </summary>
        public void TestItem()
        {
            var returned = ReturnAtCounter;
            if (Panel != ShiftPanel.Inspection || returned == null || returned.Stage != Stage.Inspection
                || returned.InspectionItem < 0) return;
            if (State.Examine(returned)) Save();
            TestStarted = Time.unscaledTime;
            int item = returned.InspectionItem;
            if (item == 1) return;
            if (!inspectionAudio)
            {
                inspectionAudio = gameObject.AddComponent<AudioSource>();
                inspectionAudio.playOnAwake = false;
                inspectionAudio.spatialBlend = 0f;
            }
            string name = (item == 0 ? "TestSpeaker" : "TestSluiting")
                + (State.HasDamage(returned) ? "Defect" : "Goed");
            var clip = Resources.Load<AudioClip>(name);
            if (clip)
            {
                inspectionAudio.Stop();
                inspectionAudio.clip = clip;
                inspectionAudio.Play();
            }
        }

        /// <summary>
        /// When Season rejects the choice, the message points to the other option. The visitor
        /// leaves only once the booking reaches Returned.
        /// </summary>
        public void SortItem(bool toWorkshop)
        {
            var returned = ReturnAtCounter;
            if (Panel != ShiftPanel.Inspection || returned == null) return;
            if (!State.SortReturn(returned, toWorkshop))
            {
                Tell(toWorkshop ? "De test is goed. Geef dit artikel vrij."
                    : "Er is schade. Stuur dit artikel naar het gereedschapsbord.");
                return;
            }
            Save();
            if (returned.Stage != Stage.Returned) return;
            pickup.Leave();
            Show(ShiftPanel.Street);
            Tell("Retour afgerond · " + (returned.InspectedCount - returned.DamageCount)
                + " vrijgegeven · " + returned.DamageCount + " naar het gereedschapsbord");
        }

        /// <summary>
        /// The refund is the deposit received minus the deduction. With 100 received and 30
        /// deducted, 70 is returned.
        /// </summary>
        public void RefundDeposit(bool deduct)
        {
            var returner = ReturnAtCounter;
            if (Panel != ShiftPanel.Inspection || !State.SettleDeposit(returner, deduct)) return;
            Save();
            pickup.Leave();
            Show(ShiftPanel.Street);
            Tell(returner.Client + " krijgt " + Season.Money(returner.DepositReceived - returner.DepositDeducted)
                + " borg terug. Verrekend " + Season.Money(returner.DepositDeducted) + ".");
        }

        /// <summary>
        /// restore lets the bay jump straight to the current situation, as used after loading and
        /// resuming, rather than animating toward it.
        /// </summary>
        void UpdateBay(float dt, bool restore = false)
        {
            if (!pickup) return;
            var next = State.NextReturn();
            pickup.Display(Order, next, State.WorkMinutes,
                next == null ? 0 : State.ReturnAppointment(next), dt, restore);
        }

        public void NextDay()
        {
            State.EndDay();
            // If the last day is over but returns are still open, the game stays on the street
            // instead of starting a new morning.
            if (!State.Finished && State.Day == Season.LastDay && State.WorkMinutes >= Season.DayMinutes)
            {
                Show(ShiftPanel.Street);
                Save();
                Tell("Neem de laatste retouren aan om het seizoen af te sluiten.");
                return;
            }
            StartMorning();
        }

        void StartMorning()
        {
            // Each morning starts with empty hands, no departure running and the van back in its
            // park spot.
            Carry = -1; tripTime = -1f;
            if (pickup) pickup.ResetBay();
            van.SetPositionAndRotation(vanPark, vanFacing);
            Save();
            Show(State.Finished ? ShiftPanel.Result : ShiftPanel.Street);
            // Adds up the invoice amounts of every job paid on the new day, for the morning
            // notice.
            int received = State.Jobs.Where(j => j.PaidDay == State.Day).Sum(j => j.InvoiceAmount);
            Booking next = State.NextReturn();
            string returnText = next == null ? "De garage is open."
                : next.Stage == Stage.Inspection ? "Er staat een retourcontrole klaar."
                : next.Client + " brengt materieel terug om " + Season.ClockText(State.ReturnAppointment(next)) + ".";
            Tell(State.Finished ? "Het seizoen is afgelopen."
                : "Dag " + State.Day + " · " + returnText
                + (received > 0 ? " Ontvangen " + Season.Money(received) + "." : ""));
        }

        public void TogglePause()
        {
            if (State.Finished) return;
            State.ClockPaused = !State.ClockPaused;
            stickValue = Vector2.zero;
            Save();
        }

        public void ToggleSpeed()
        {
            if (State.Finished) return;
            State.FastClock = !State.FastClock;
            // Switching speed also resumes a paused clock.
            State.ClockPaused = false;
            Save();
        }

        /// <summary>
        /// Advances the game clock by real seconds, capped at one per frame by Update. Several
        /// values are taken before the advance so changes can be reported: the day, the order and
        /// the hand item. A new day or the season's end hands over to StartMorning.
        /// </summary>
        void TickClock(float delta)
        {
            if (State.ClockPaused || State.Finished || suspended || !hasFocus || hud.ReadingDecision) return;
            int day = State.Day;
            var active = Order; int heldBefore = State.HandItem;
            State.AdvanceTime(delta);
            var reply = State.TakeCustomerReply();
            if (State.Finished || State.Day != day) { StartMorning(); return; }
            if (heldBefore > 0 && State.HandItem == 0)
            { Save(); Tell(Season.Items[heldBefore - 1] + " klaar en terug in de voorraad."); }
            if (reply != null && reply.Stage == Stage.Offer)
            {
                Save();
                Tell((reply.ByMail ? "Mail · " : "Terugbelbericht · ") + reply.Client
                    + (reply.Approved ? " gaat akkoord." : " vraagt een nieuwe prijs."));
            }
            if (active != null && active.Stage == Stage.Missed)
            {
                if (active.IsPickup && pickup && pickup.Visitor == active) pickup.Leave();
                Carry = -1;
                Save();
                Tell((active.IsPickup ? "Afhaalafspraak gemist · " : "Soundcheck gemist · ")
                    + active.Title + " · −6 reputatie");
            }
            // Autosave happens after 12 counted seconds. Any other Save resets the count.
            autosaveTimer += delta;
            if (autosaveTimer >= 12f) Save();
        }

        void LightShift()
        {
            // Updates only after the clock has moved at least two minutes, which limits sun
            // changes to about every two game minutes.
            if (!RenderSettings.sun || Mathf.Abs(State.WorkMinutes - lastLightMinute) < 2f) return;
            lastLightMinute = State.WorkMinutes;
            float t = State.WorkMinutes / Season.DayMinutes;
            // Follows a sine over the day, 0 at the start and end and 1 at midday. At t = 0.5 the
            // sun has pitch 55°, yaw -18° and intensity 1.13.
            float day = Mathf.Sin(t * Mathf.PI);
            var sun = RenderSettings.sun;
            sun.transform.rotation = Quaternion.Euler(34f + day * 21f, -40f + t * 44f, 0f);
            sun.color = Color.Lerp(new Color(1f, .87f, .71f), new Color(1f, .96f, .87f), day);
            sun.intensity = 1.01f + day * .12f;
        }

        public void Restart()
        {
            // A fresh season replaces State completely. The scene objects are then reset to the
            // positions captured in Awake.
            State = Season.New(Environment.TickCount);
            Carry = -1; tripTime = -1f;
            State.EnterGarageCareer();
            SyncProduction();
            if (pickup) pickup.ResetBay();
            walker.enabled = false; walker.transform.position = spawn; walker.enabled = true;
            van.SetPositionAndRotation(vanPark, vanFacing);
            Save();
            Show(ShiftPanel.Street);
        }

        /// <summary>
        /// The first non-null prompt wins: home first, then production, then the station.
        /// </summary>
        public string Prompt()
        {
            string homePrompt = HomePrompt();
            if (homePrompt != null) return homePrompt;
            var productionPrompt = ProductionPrompt();
            if (productionPrompt != null) return productionPrompt;
            switch (Near)
            {
                case WorkSpot.RepairBench: return "Gereedschapsbord";
                case WorkSpot.Speaker: return "Speaker pakken";
                case WorkSpot.Lamp: return "Spot pakken";
                case WorkSpot.StageDeck: return "Podiumdeel pakken";
                case WorkSpot.Dock:
                    if (Order == null) return State.Trips < State.Vans ? "" : "Dag afsluiten";
                    if (Order.IsPickup) return "";
                    if (!VanParked) return "";
                    if (Carry >= 0) return Pieces > 1 ? "2 cases inladen" : "Case inladen";
                    if (Order.Stage != Stage.Packed) return "Cases verzegelen";
                    return Order.Production == ProductionStep.Loading ? "Stap in en vertrek" : "Bus versturen";
                case WorkSpot.Pickup:
                    if (ReturnAtCounter != null && (Carry < 0 || Order == null || !Order.IsPickup))
                        return ReturnAtCounter.AwaitingRefund ? "Borg afrekenen"
                            : ReturnAtCounter.Stage == Stage.Inspection ? "Controle hervatten" : "Retour aannemen";
                    if (Order == null) return "Bekijk afhaalopdrachten";
                    if (!Order.IsPickup) return "";
                    if (Carry >= 0) return Pieces > 1 ? "2 cases klaarzetten" : "Case klaarzetten";
                    if (Order.Stage == Stage.Packed)
                        return State.WorkMinutes < Order.PickupMinute
                            ? "Klant om " + Season.ClockText(Order.PickupMinute)
                            : "Aan klant meegeven";
                    return "Cases verzegelen";
                case WorkSpot.Gate: return State.HasWarehouse ? "Voorraad openen" : "Uitbouwen · € 850";
                default: return "";
            }
        }

        /// <summary>
        /// The title screen only lays out the HUD, reads pointers and listens for Enter. In play,
        /// the clock ticks before production, spot detection, HUD layout, input and movement, so
        /// the HUD shows this frame's state.
        /// </summary>
        void Update()
        {
            if (Updates.OnTitle)
            {
                hud.Layout();
                ReadPointers();
                if (Input.GetKeyDown(KeyCode.Return)) EnterGame();
                return;
            }
            UpdateOpeningCall();
            if (Input.GetKeyDown(KeyCode.Space)) TogglePause();
            if (Input.GetKeyDown(KeyCode.Tab)) ToggleSpeed();
            // skipClockFrame drops one tick after focus changes, resuming or entering the game, so
            // the long frame gap is not added to the clock.
            if (skipClockFrame) skipClockFrame = false;
            else TickClock(Mathf.Min(Time.unscaledDeltaTime, 1f));
            UpdateProduction();
            LightShift();
            FindSpot();
            hud.Layout();
            ReadPointers();
            UpdateMovement();
        }

        /// <summary>
        /// The game is entered only if Updates accepts it. Time spent away is then resumed through
        /// ResumeStaff.
        /// </summary>
        public void EnterGame()
        {
            if (!Updates.EnterGame()) return;
            ResumeStaff();
            CancelPointers();
            hud.Clear();
            skipClockFrame = true;
        }

        // -- shared pointer plumbing ---------------------------------------

        void ReadPointers()
        {
            // Touches take priority over the mouse. The mouse is pointer -2 and counts as pressed
            // only from a press seen by this component.
            int touches = Input.touchCount;
            if (touches > 0)
            {
                for (int i = 0; i < touches; i++)
                {
                    var t = Input.GetTouch(i);
                    var p = hud.Point(t.position);
                    if (t.phase == TouchPhase.Began) Press(t.fingerId, p);
                    else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                        Release(t.fingerId, p, t.phase == TouchPhase.Ended);
                    else Drag(t.fingerId, p);
                }
            }
            else
            {
                var p = hud.Point(Input.mousePosition);
                if (Input.GetMouseButtonDown(0)) { mouseDown = true; Press(-2, p); }
                if (mouseDown && Input.GetMouseButton(0)) Drag(-2, p);
                if (Input.GetMouseButtonUp(0)) { Release(-2, p, true); mouseDown = false; }
            }
        }

        /// <summary>
        /// Escape works through a chain: it declines a ringing call, opens the phone from the
        /// street, goes back inside the phone, or else returns to the street.
        /// </summary>
        void UpdateMovement()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (State.OpeningCallRinging) FinishOpeningCall(false);
                else if (Panel == ShiftPanel.Street) hud.OpenPhone();
                else if (Panel == ShiftPanel.Phone) hud.PhoneBack();
                else Show(ShiftPanel.Street);
            }
            if (!State.OpeningCallRinging && Input.GetKeyDown(KeyCode.E)) Interact(); // First-call question uses the call controls, not E.

            // Keys add to the stick value, and the sum is clamped to length 1 in Walk, so key and
            // stick together never exceed full speed.
            Vector2 move = stickValue;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) move.y += 1f;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) move.y -= 1f;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) move.x += 1f;
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) move.x -= 1f;

            if (!State.ClockPaused && !State.Finished && !suspended && hasFocus)
            {
                if (Panel == ShiftPanel.Street && State.ActiveProduction?.Driving != true)
                    Walk(Vector2.ClampMagnitude(move, 1f), Time.deltaTime);
                AnimateVehicles(Time.deltaTime * State.ClockRate);
            }
            // The pickup bay keeps animating at the game rate, but receives zero time while the
            // app is unfocused or suspended.
            UpdateBay(hasFocus && !suspended ? Time.deltaTime * State.ClockRate : 0f);
        }

        /// <summary>
        /// A press on a HUD button claims the tap slot if it is free. Any other press on the street
        /// claims the stick if it is free.
        /// </summary>
        void Press(int id, Vector2 p)
        {
            if (hud.HasButton(p)) { if (tapFinger == -1) { tapFinger = id; tapStart = p; } return; }
            if (!Updates.OnTitle && Panel == ShiftPanel.Street && stickFinger == -1)
            { stickFinger = id; stickStart = p; stickValue = Vector2.zero; }
        }

        /// <summary>
        /// A tap is cancelled after 18 pixels of movement, unless it began on the home handle. The
        /// stick has a 4 pixel dead zone and reaches full deflection at 38 pixels, with y negated.
        /// A drag of (19, -19) gives (0.5, 0.5).
        /// </summary>
        void Drag(int id, Vector2 p)
        {
            if (id == tapFinger && !hud.IsHomeHandle(tapStart) && (p - tapStart).sqrMagnitude >= 18f * 18f) tapFinger = -1;
            if (stickFinger != id) return;
            Vector2 raw = p - stickStart;
            stickValue = raw.sqrMagnitude < 16f ? Vector2.zero
                : Vector2.ClampMagnitude(new Vector2(raw.x, -raw.y) / 38f, 1f);
        }

        /// <summary>
        /// Lifting the stick finger centres the stick. A valid tap release either triggers the home
        /// handle, after an upward drag of over 28 pixels that is steeper than it is wide, or taps
        /// the HUD if it moved less than 18 pixels.
        /// </summary>
        void Release(int id, Vector2 p, bool valid)
        {
            if (id == stickFinger) { stickFinger = -1; stickValue = Vector2.zero; }
            if (id != tapFinger) return;
            tapFinger = -1;
            if (!valid) return;
            var drag = p - tapStart;
            if (hud.IsHomeHandle(tapStart) && drag.y < -28f && Mathf.Abs(drag.x) < -drag.y)
            { hud.ActivateHomeHandle(); return; }
            if (drag.sqrMagnitude < 18f * 18f) hud.Tap(tapStart, p);
        }

        /// <summary>
        /// Movement is relative to the camera's flattened forward and right axes. It stops while
        /// eating or doing a hand task and slows from 4.35 to 3.25 while carrying. A constant
        /// downward push of 3 keeps the controller on the ground.
        /// </summary>
        public void Walk(Vector2 move, float dt)
        {
            var world = Vector3.ProjectOnPlane(overview.transform.forward, Vector3.up).normalized * move.y
                      + overview.transform.right * move.x;
            if (State.Eating || State.HandTask != CareKind.None) world = Vector3.zero;
            walker.Move((world * (Carry >= 0 || State.HandItem > 0 ? 3.25f : 4.35f) + Vector3.down * 3f) * dt);
            if (world.sqrMagnitude > .01f)
                body.rotation = Quaternion.Slerp(body.rotation, Quaternion.LookRotation(world), 1f - Mathf.Exp(-15f * dt));
            stride += dt * 12f;
            // Legs swing up to ±25°, scaled by input strength, so they rest when there is no
            // input.
            float l = Mathf.Sin(stride) * 25f * move.magnitude;
            leftLeg.localRotation = Quaternion.Euler(l, 0, 0);
            rightLeg.localRotation = Quaternion.Euler(-l, 0, 0);
        }

        /// <summary>
        /// Finds the closest station within 1.7 units. The dock is tested as a box in its local
        /// space and wins at once. Stops 0 to 6 map to WorkSpot 1 to 7, stop 7 to 9 and stop 8 to
        /// 10. With the warehouse, short shelf stops give way to the long shelves, three sections
        /// per kind.
        /// </summary>
        public void FindSpot()
        {
            Near = WorkSpot.None; NearbyPoint = null;
            float best = 1.7f * 1.7f;
            for (int i = 0; i < stops.Length; i++)
            {
                if (State.HasWarehouse && i >= 1 && i <= 3 && longShelves != null && longShelves.Length > 0) continue;
                if (i == 4)
                {
                    var dock = stops[i].InverseTransformPoint(walker.transform.position);
                    if (Mathf.Abs(dock.x) <= 1.08f && dock.z >= -.78f && dock.z <= 1.44f)
                    { Near = WorkSpot.Dock; NearbyPoint = stops[i]; return; }
                    continue;
                }
                var offset = walker.transform.position - stops[i].position; offset.y = 0;
                if (offset.sqrMagnitude >= best) continue;
                best = offset.sqrMagnitude; NearbyPoint = stops[i];
                Near = (WorkSpot)(i <= 6 ? i + 1 : i == 7 ? 9 : 10);
            }
            if (State.HasWarehouse && longShelves != null)
                for (int i = 0; i < longShelves.Length; i++)
                {
                    var offset = walker.transform.position - longShelves[i].position; offset.y = 0;
                    if (offset.sqrMagnitude >= best) continue;
                    best = offset.sqrMagnitude; NearbyPoint = longShelves[i];
                    Near = (WorkSpot)(2 + i / 3);
                }
            if (pickup)
            {
                var offset = walker.transform.position - pickup.handover.position; offset.y = 0;
                // The pickup counter wins only if it is closer than everything found so far and
                // within 1.45 units.
                if (offset.sqrMagnitude < Mathf.Min(best, 1.45f * 1.45f))
                { Near = WorkSpot.Pickup; NearbyPoint = pickup.handover; }
            }
        }

        void AnimateVehicles(float dt)
        {
            // Traffic loops over 52 units at 3.2 units per second, which is a 16.25 second
            // circuit.
            wheelTime += dt; float circuitM = 52f;
            traffic.position = roadStart + Vector3.right * Mathf.Repeat(wheelTime * 3.2f, circuitM);
            if (tripTime < 0) return;
            tripTime += dt;
            // The tail lift closes over 0.8 s. The van then backs out for 1.4 s and turns while
            // driving off. It is reset and the depot refreshed after 6 s.
            if (tailLift) tailLift.localRotation = Quaternion.Euler(Mathf.Lerp(-24f, 90f, Mathf.Clamp01(tripTime / .8f)), 0, 0);
            if (tripTime < .8f) return;
            float a = tripTime - .8f;
            if (a < 1.4f) van.position = vanPark + (Vector3.back * 2.8f + Vector3.right * 1.5f) * a;
            else
            {
                float turn = a - 1.4f;
                van.rotation = Quaternion.Slerp(vanFacing, Quaternion.Euler(0, 90, 0), Mathf.Clamp01(turn));
                // Continues from where the backing-out phase stopped: 2.8 × 1.4 = 3.92 back and
                // 1.5 × 1.4 = 2.1 to the right.
                van.position = vanPark + Vector3.back * 3.92f + Vector3.right * (2.1f + turn * 5.2f);
            }
            if (tripTime > 6f)
            { tripTime = -1; van.SetPositionAndRotation(vanPark, vanFacing); RefreshDepot(); }
        }

        void LateUpdate()
        {
            if (Updates.OnTitle) return;
            float aspect = overview.aspect;
            // The zoom fits the garage width at narrow aspects. At aspect 0.5 the overview size is
            // 27, or 30 with the warehouse, and the close view is 9.5.
            float widthSize = (State.HasWarehouse ? 15f : 13.5f) / Mathf.Max(.35f, aspect);
            float overviewSize = Mathf.Max(State.HasWarehouse ? 9.4f : 8f, widthSize);
            float readable = Mathf.Max(5.55f, 4.75f / Mathf.Max(.48f, aspect));
            Vector3 target = atVenue && venue ? venue.position + Vector3.up
                : new Vector3(1.8f, 1.15f, State.HasWarehouse ? 3.35f : 1.98f);
            Vector3 position = OverviewMode ? target - overview.transform.forward * 18f
                                            : walker.transform.position + cameraArm;
            // The same easing factor is used for zoom and position, so both reach their targets
            // together at any frame rate.
            float easing = 1f - Mathf.Exp(-6f * Time.deltaTime);
            overview.orthographicSize = Mathf.Lerp(overview.orthographicSize,
                OverviewMode ? overviewSize : readable, easing);
            overview.transform.position = Vector3.Lerp(overview.transform.position, position, easing);
        }

        void OnGUI()
        {
            // Painting runs only on Repaint events, so the HUD draws once per frame rather than
            // once per GUI event.
            if (hud != null && Event.current.type == EventType.Repaint) hud.Paint();
        }

        /// <summary>
        /// Losing focus drops every pointer and records the away time. Regaining it catches the
        /// shift up.
        /// </summary>
        void OnApplicationFocus(bool focus)
        {
            hasFocus = focus;
            skipClockFrame = true;
            if (focus) { ResumeStaff(); return; }
            stickFinger = tapFinger = -1;
            stickValue = Vector2.zero;
            mouseDown = false;
            LeaveStaff();
        }

        void LeaveStaff()
        {
            // Away time is not recorded while a decision is open. Saving still happens.
            if (State == null || hud == null || !Updates || Updates.OnTitle) return;
            if (!hud.ReadingDecision) State.MarkAway(DateTime.UtcNow.Ticks);
            Save();
        }

        void ResumeStaff()
        {
            // AwaySinceUtc of 0 means no away time is pending, so there is nothing to resume.
            if (State == null || !Updates || Updates.OnTitle || suspended || !hasFocus || State.AwaySinceUtc == 0)
                return;
            bool happened = State.ResumeShift(DateTime.UtcNow.Ticks);
            SyncProduction();
            UpdateBay(0, true);
            Save();
            if (happened) Tell(State.LastShiftReport);
        }

        void OnApplicationPause(bool pause)
        {
            suspended = pause;
            skipClockFrame = true;
            // Pausing and quitting record the away time, and unpausing catches the shift up, the
            // same path used for focus changes.
            if (pause) LeaveStaff();
            else ResumeStaff();
        }
        void OnApplicationQuit() => LeaveStaff();

        /// <summary>
        /// The synthesized clips were created at runtime, so they are destroyed here along with the
        /// store and the HUD.
        /// </summary>
        void OnDestroy()
        {
            if (ringtone && ringtone.clip) Destroy(ringtone.clip);
            if (liveMusic && liveMusic.clip) Destroy(liveMusic.clip);
            if (desktopStore != null) desktopStore.Dispose();
            if (hud != null) hud.Dispose();
        }
    }
}
