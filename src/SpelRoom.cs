/*
 * Runs a room as a fixed-rate simulation at 30 steps per second, with GameMaker-style object
 * events and interpolated drawing. Each frame owes the elapsed time in steps, runs at most three
 * whole steps, and keeps the remainder as Tussenstand for drawing between step positions. The host
 * and offline play run every object event, plus movement and collisions. A client runs only the
 * room hooks, then moves a smoothed network clock and handles events. It then advances imitating
 * objects up to a delayed drawing step. Objects join a flat list and per-type lists on
 * registration. On the host, new or changed networked objects are queued until NetAankondigen
 * sends them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Urho;
using GDF;

namespace GDF_shockwave;

public abstract class SpelRoom : Room
{
    public const double STAPPEN_PER_SECONDE = 30;

    /// <summary>
    /// Owed fractional steps, carried from frame to frame.
    /// </summary>
    private double achterstand;
    /// <summary>
    /// Set by Maak and NetMaak just before InstanceCreate, so they are in place during creation.
    /// </summary>
    internal double nieuweX, nieuweY;
    internal Gedrag nieuwGedrag = Gedrag.Rekenen;

    /// <summary>
    /// Static, so ids keep rising across rooms; 0 means an object has no network id yet.
    /// </summary>
    private static int laatsteNetId;
    private double netLaatsteTijd;
    public int NetOntvangenTeller;

    public double Tussenstand { get; private set; }
    public int Stappen { get; private set; }

    private readonly List<GmObject> objecten = new();
    /// <summary>
    /// Each object is listed under its own type and every base type up to, not including, Instance.
    /// </summary>
    private readonly Dictionary<Type, List<GmObject>> perType = new();
    private readonly Stopwatch klok = new();

    public double RoomBreedte = 1024;
    public double RoomHoogte = 768;

    /// <summary>
    /// gedrukt collects presses across frames until a step runs; gedruktDezeStap holds them only
    /// during that step, so presses in frames without a step are not lost.
    /// </summary>
    private readonly HashSet<Urho.Key> gedrukt = new();
    private readonly HashSet<Urho.Key> gedruktDezeStap = new();

    private readonly List<GmObject> netNieuw = new(), netVernieuwd = new();
    /// <summary>
    /// Host messages with any other epoch are ignored.
    /// </summary>
    protected int netEpoch = -1;
    private readonly Dictionary<int, GmObject> netObjecten = new();
    internal readonly Dictionary<int, List<Tank.Moment>> tijdlijnen = new();
    /// <summary>
    /// -1 means no host step received yet or clock not started; the jitter estimate starts at half
    /// a step.
    /// </summary>
    private int netLaatsteStap = -1;
    private double netKlokStap = -1;
    private double netSchommeling = 0.5;

    public SpelRoom() { }

    public T Maak<T>(double x, double y) where T : GmObject => (T)Maak(typeof(T), x, y);

    public GmObject Maak(Type type, double x, double y)
    {
        nieuweX = x; nieuweY = y;
        return (GmObject)InstanceCreate(Gm.NaarGdf(x, y, 0), type);
    }

    internal void Registreer(GmObject o)
    {
        objecten.Add(o);
        for (var s = o.GetType(); s != null && s != typeof(Instance); s = s.BaseType)
        {
            if (!perType.TryGetValue(s, out var lijst)) perType.Add(s, lijst = new());
            lijst.Add(o);
        }
        // Only the host queues objects it computes itself that have a network kind.
        if (Netwerk.IsHost && o.Gedrag == Gedrag.Rekenen && o.NetSoort != NetSoort.Geen) netNieuw.Add(o);
    }

    internal void Afmelden(GmObject o)
    {
        objecten.Remove(o);
        for (var s = o.GetType(); s != null && s != typeof(Instance); s = s.BaseType)
            if (perType.TryGetValue(s, out var lijst)) lijst.Remove(o);
        if (Netwerk.IsHost && o.Gedrag == Gedrag.Rekenen)
        {
            // An object removed before it got an id simply leaves the queue; otherwise a removal
            // event is sent if the object asks for one.
            if (o.NetId == 0) netNieuw.Remove(o);
            else if (o.NetWegMelden)
                Netwerk.Gebeurtenis(Netwerk.G_WEG, Stappen,
                    w => w.Int(o.NetId));
        }
        // The reference check keeps a newer object that reused the id from being unlinked.
        if (o.NetId != 0 && netObjecten.TryGetValue(o.NetId, out var nu) && ReferenceEquals(nu, o))
            netObjecten.Remove(o.NetId);
    }

    public List<GmObject> Objecten(Type type)
        => perType.TryGetValue(type, out var lijst) ? lijst : leeg;

    public IEnumerable<T> Alle<T>() where T : GmObject
    {
        // Iterates a copy, so objects created or destroyed during the loop do not break it, and
        // skips ones no longer existing.
        foreach (var o in Objecten(typeof(T)).ToArray())
            if (o.Bestaat) yield return (T)o;
    }

    /// <summary>
    /// Counts list entries without the Bestaat filter used by Alle; instance_find returns null past
    /// the end.
    /// </summary>
    public int instance_number<T>() where T : GmObject => Objecten(typeof(T)).Count;

    public T instance_find<T>(int n) where T : GmObject
    {
        var lijst = Objecten(typeof(T));
        if (n >= lijst.Count) return default;
        return (T)lijst[n];
    }

    public bool keyboard_check(Urho.Key toets)
    {
        // LShift stands for either shift key and Return for either enter key.
        if (toets == Urho.Key.LShift)
            return Game.Input.GetKey(Urho.Key.LShift) || Game.Input.GetKey(Urho.Key.RShift) ||
                gedruktDezeStap.Contains(Urho.Key.LShift) || gedruktDezeStap.Contains(Urho.Key.RShift);
        if (toets == Urho.Key.Return)
            return Game.Input.GetKey(Urho.Key.Return) || Game.Input.GetKey(Urho.Key.KP_Enter) ||
                gedruktDezeStap.Contains(Urho.Key.Return) || gedruktDezeStap.Contains(Urho.Key.KP_Enter);
        // Held now, or pressed in the frames feeding this step, so a very short press still counts
        // once.
        return Game.Input.GetKey(toets) || gedruktDezeStap.Contains(toets);
    }

    public bool keyboard_check_pressed(Urho.Key toets)
    {
        if (toets == Urho.Key.LShift)
            return gedruktDezeStap.Contains(Urho.Key.LShift) || gedruktDezeStap.Contains(Urho.Key.RShift);
        if (toets == Urho.Key.Return)
            return gedruktDezeStap.Contains(Urho.Key.Return) || gedruktDezeStap.Contains(Urho.Key.KP_Enter);
        return gedruktDezeStap.Contains(toets);
    }

    protected sealed override void Step()
    {
        Geluid.Laad();
        Netwerk.Verwerk();
        if (Game.SwitchingRooms) return;

        // Only these keys are buffered between steps; others rely on the current key state alone.
        foreach (var toets in bewaakteToetsen)
            if (Game.Input.GetKeyPress(toets)) gedrukt.Add(toets);

        ElkFrame();
        if (Netwerk.IsKlant) Netwerk.KlantVerstuur();

        if (!klok.IsRunning) klok.Start();
        // Example: a 50 ms frame adds 1.5 steps, one step runs and 0.5 remains as Tussenstand.
        double dt = klok.Elapsed.TotalSeconds;
        achterstand += dt * STAPPEN_PER_SECONDE;
        klok.Restart();
        // After a long stall at most three steps run instead of catching up on all of them.
        if (achterstand > 3) achterstand = 3;

        while (achterstand >= 1)
        {
            achterstand--;
            gedruktDezeStap.Clear();
            gedruktDezeStap.UnionWith(gedrukt);
            gedrukt.Clear();
            GmStap();
            gedruktDezeStap.Clear();
            // A room switch inside a step stops all further work on this room.
            if (Game.SwitchingRooms) return;
        }
        Tussenstand = achterstand;

        if (!Simuleert)
        {
            NetKlokBijwerken(dt);
            VerwerkGebeurtenissen();
            if (Game.SwitchingRooms) return;
            KlantBijwerken();
        }

        // Objects are drawn at interpolated positions between the last step's start and end.
        foreach (var o in objecten.ToArray())
            if (o.Bestaat)
            {
                o.RekenTekenpositie(Tussenstand);
                o.Teken();
            }
        Teken();
    }

    /// <summary>
    /// True for host and offline play; only a client does not simulate.
    /// </summary>
    public bool Simuleert => !Netwerk.IsKlant;

    private void GmStap()
    {
        Stappen++;
        if (!Simuleert)
        {
            BeginStap();
            Stap();
            if (Game.SwitchingRooms) return;
            EindStap();
            return;
        }
        if (Netwerk.IsHost) Netwerk.HostBeginStap();

        var alle = objecten.ToArray();
        // Start positions recorded before any event, the end positions after all of them, for
        // drawing interpolation.
        foreach (var o in alle) { o.tx0 = o.x; o.ty0 = o.y; o.tz0 = o.z; }

        BeginStap();
        foreach (var o in alle)
            if (o.Bestaat) o.BeginStap();

        // A positive alarm counts down; on reaching 0 it is set to -1 before Alarm runs, so Alarm
        // may set it again. Example: 2 fires on the second step.
        foreach (var o in objecten.ToArray())
            for (int i = 0; i < o.alarm.Length && o.Bestaat; ++i)
                if (o.alarm[i] > 0)
                {
                    o.alarm[i]--;
                    if (o.alarm[i] == 0)
                    {
                        o.alarm[i] = -1;
                        o.Alarm(i);
                    }
                }

        Stap();
        if (Game.SwitchingRooms) return;
        foreach (var o in objecten.ToArray())
            if (o.Bestaat) o.Stap();

        // Beweeg runs for every listed object, without the Bestaat check.
        foreach (var o in objecten.ToArray()) Beweeg(o);

        foreach (var o in objecten.ToArray())
        {
            // Each object tests the types it lists; a pair that list each other gets a Botsing
            // event on both sides. Iteration stops once the object is destroyed.
            var botsingen = o.Botsingen;
            if (botsingen == null || o.masker == null) continue;
            foreach (var type in botsingen)
                foreach (var ander in Objecten(type).ToArray())
                {
                    if (!o.Bestaat) break;
                    if (!ReferenceEquals(ander, o) && ander.Bestaat && ander.masker != null && o.Raakt(ander))
                        o.Botsing(ander);
                }
        }

        EindStap();
        foreach (var o in objecten.ToArray())
            if (o.Bestaat) o.EindStap();

        foreach (var o in objecten.ToArray()) { o.tx1 = o.x; o.ty1 = o.y; o.tz1 = o.z; }
        NaStap();
    }

    /// <summary>
    /// Friction moves speed toward zero without crossing it (0.3 with friction 0.5 gives 0), then
    /// hspeed and vspeed are added to the position.
    /// </summary>
    private static void Beweeg(GmObject o)
    {
        o.xprevious = o.x;
        o.yprevious = o.y;
        if (o.friction != 0)
        {
            double snelheid = o.speed;
            if (snelheid > 0) o.speed = Math.Max(0, snelheid - o.friction);
            else if (snelheid < 0) o.speed = Math.Min(0, snelheid + o.friction);
        }
        o.x += o.hspeed;
        o.y += o.vspeed;
    }

    protected virtual void BeginStap() { }
    protected virtual void Stap() { }
    protected virtual void EindStap() { }
    protected virtual void NaStap() { }
    protected virtual void ElkFrame() { }
    protected virtual void Teken() { }

    internal void NetVernieuwd(GmObject o)
    {
        // Host only; each object is queued at most once per announcement.
        if (Netwerk.IsHost && !netVernieuwd.Contains(o)) netVernieuwd.Add(o);
    }

    protected void NetAankondigen()
    {
        foreach (var o in netNieuw)
        {
            if (!o.Bestaat) continue;
            // The type's index in netTypen is the byte sent; unlisted types (-1) and index 0 get
            // no id and are never sent.
            int soort = Array.IndexOf(netTypen, o.GetType());
            if (soort <= 0) continue;
            o.NetId = ++laatsteNetId;
            Netwerk.Gebeurtenis(Netwerk.G_NIEUW, Stappen, w =>
            {
                w.Int(o.NetId);
                w.Byte(soort);
                w.Float(o.x);
                w.Float(o.y);
                o.SchrijfAanmaak(w);
            });
        }
        foreach (var o in netVernieuwd)
        {
            // An object that is both new and changed is sent only as new.
            if (o.Bestaat && o.NetId != 0 && !netNieuw.Contains(o))
                Netwerk.Gebeurtenis(Netwerk.G_STAAT, Stappen, w =>
                {
                    w.Int(o.NetId);
                    w.Float(o.x);
                    w.Float(o.y);
                    o.SchrijfAanmaak(w);
                });
        }
        netNieuw.Clear();
        netVernieuwd.Clear();
    }

    public static double NetKlok => Netwerk.Klok;
    public double NetTekenStap { get; private set; }
    public double NetVertraging { get; private set; }
    public double NetSchommeling => netSchommeling;

    internal void OntvangHostStap(int epoch, int stap)
    {
        // Other epochs and steps not newer than the last one are dropped.
        if (epoch != netEpoch || stap <= netLaatsteStap) return;
        double nu = NetKlok;
        if (netLaatsteStap >= 0)
        {
            // Jitter is a slow average of how far the step differs from the one predicted.
            // Example: last 100, 0.1 s later 104 arrives, expected 103, estimate 0.5 becomes
            // 0.515.
            double verwacht = netLaatsteStap + (nu - netLaatsteTijd) * STAPPEN_PER_SECONDE;
            double afwijking = Math.Min(10, Math.Abs(verwacht - stap));
            netSchommeling = netSchommeling * 0.97 + afwijking * 0.03;
        }
        netLaatsteStap = stap;
        netLaatsteTijd = nu;
    }

    internal void OntvangTanks(int epoch, int stap, PakketLezer r)
    {
        if (epoch != netEpoch) return;
        // Payload is steps-per-update (at least 1), a count, then an id and a moment per tank,
        // appended to that id's timeline.
        NetwerkSpel.StappenPerUpdate = Math.Max(1, r.Byte());
        int aantal = r.Byte();
        for (int i = 0; i < aantal; ++i)
        {
            int id = r.Int();
            var moment = Tank.LeesMoment(r, stap);
            if (!tijdlijnen.TryGetValue(id, out var lijn)) tijdlijnen.Add(id, lijn = new());
            Tank.VoegToe(lijn, moment);
        }
        NetOntvangenTeller++;
    }

    private void NetKlokBijwerken(double dt)
    {
        if (netLaatsteStap < 0) return;
        // Target is the last host step plus elapsed time in steps, capped at 10 steps ahead.
        double doel = netLaatsteStap + Math.Min((NetKlok - netLaatsteTijd) * STAPPEN_PER_SECONDE, 10);
        // An unset clock, or one off by more than 20 steps, jumps to the target; otherwise it runs
        // at real time and eases 5% toward it.
        if (netKlokStap < 0 || Math.Abs(doel - netKlokStap) > 20)
            netKlokStap = doel;
        else
        {
            netKlokStap += dt * STAPPEN_PER_SECONDE;
            netKlokStap += (doel - netKlokStap) * 0.05;
        }
        int perUpdate = Math.Max(1, NetwerkSpel.StappenPerUpdate);
        // Delay is perUpdate + 0.5 + twice the jitter, kept within perUpdate + 0.5 and perUpdate +
        // 5; perUpdate 2 with jitter 0.5 gives 3.5.
        NetVertraging = Math.Max(perUpdate + 0.5, Math.Min(perUpdate + 5, perUpdate + 0.5 + 2 * netSchommeling));
        NetTekenStap = netKlokStap - NetVertraging;
    }

    protected virtual void VerwerkGebeurtenissen() { }

    protected GmObject NetMaak(PakketLezer r, int stap)
    {
        int id = r.Int();
        int soort = r.Byte();
        double x = r.Float();
        double y = r.Float();
        if (soort <= 0 || soort >= netTypen.Length) return null;
        // Objects made from the network are created inactive and then given the behaviour matching
        // their network kind.
        nieuwGedrag = Gedrag.Stil;
        var o = Maak(netTypen[soort], x, y);
        o.Gedrag = o.NetSoort == NetSoort.Volgen ? Gedrag.Volgen
            : o.NetSoort == NetSoort.Nabootsen ? Gedrag.Nabootsen : Gedrag.Stil;
        o.NetId = id;
        o.LeesAanmaak(r);
        o.NetBegin(stap);
        netObjecten[id] = o;
        return o;
    }

    protected void NetStaat(PakketLezer r, int stap)
    {
        int id = r.Int();
        // Unknown or destroyed ids are ignored.
        if (!netObjecten.TryGetValue(id, out var o) || !o.Bestaat) return;
        o.x = r.Float();
        o.y = r.Float();
        o.LeesAanmaak(r);
        o.NetBegin(stap);
    }

    protected void NetWeg(PakketLezer r)
    {
        int id = r.Int();
        if (netObjecten.TryGetValue(id, out var o)) o.NetWeg();
        // The tank timeline is dropped even when no object with that id is known.
        tijdlijnen.Remove(id);
    }

    private void KlantBijwerken()
    {
        double tekenStap = NetTekenStap;
        // Example: drawing step 50.3 gives target 51; after stepping to 51, klantT is 50.3 - 50 =
        // 0.3.
        int doelStap = (int)Math.Ceiling(tekenStap);
        foreach (var o in objecten.ToArray())
        {
            if (!o.Bestaat || o.Gedrag != Gedrag.Nabootsen) continue;
            int n = 0;
            // At most 90 catch-up steps per object per frame.
            while (o.simStap < doelStap && o.Bestaat && n++ < 90)
            {
                o.tx0 = o.x; o.ty0 = o.y; o.tz0 = o.z;
                o.simStap++;
                o.BeginStap();
                o.KlantStap();
                Beweeg(o);
                o.tx1 = o.x; o.ty1 = o.y; o.tz1 = o.z;
            }
            o.klantT = Math.Max(0, Math.Min(1, tekenStap - (o.simStap - 1)));
        }
    }

    private static readonly List<GmObject> leeg = new();

    private static readonly Urho.Key[] bewaakteToetsen = {
        Urho.Key.Up, Urho.Key.Down, Urho.Key.Left, Urho.Key.Right, Urho.Key.Return, Urho.Key.KP_Enter,
        Urho.Key.Esc, Urho.Key.Space, Urho.Key.LCtrl, Urho.Key.RCtrl, Urho.Key.LShift,
        Urho.Key.RShift, Urho.Key.A, Urho.Key.D, Urho.Key.E, Urho.Key.Q, Urho.Key.S, Urho.Key.T, Urho.Key.W,
        Urho.Key.F5, Urho.Key.F6, Urho.Key.F8, Urho.Key.F9, Urho.Key.F10, Urho.Key.F11,
        Urho.Key.Backspace, Urho.Key.Delete, Urho.Key.Y, Urho.Key.N };

    /// <summary>
    /// The index is the type byte on the wire; slot 0 is empty so 0 is never valid, and host and
    /// client must share this order.
    /// </summary>
    private static readonly Type[] netTypen = {
        null, typeof(Tank), typeof(Kogel), typeof(Explosie), typeof(UpgradeWapen), typeof(UpgradePower),
        typeof(UpgradeWapenVast), typeof(UpgradePowerVast), typeof(TankStuk), typeof(Vloer), typeof(Muur) };
}
