// The stand-in engine's player loop (not Unity's API): it keeps the scene, runs frames on the real
// clock (Start, Update, coroutines, end-of-frame destroys) and applies typed commands as the device
// and React Native would.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object target, float due)> doomed = new List<(Object, float)>();
        static readonly Queue<Action> inputs = new Queue<Action>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastTick = -1;
        static int frame, lastActivity;

        static double Now => clock.Elapsed.TotalSeconds;

        /// <summary>
        /// Runs one frame: input, pending Start()s, Update()s, coroutines, then the destroys that are due.
        /// </summary>
        public static void Tick()
        {
            double now = Now;
            Time.deltaTime = lastTick < 0 ? 0 : (float)Math.Min(now - lastTick, 1.0 / 3);
            Time.time += Time.deltaTime;
            lastTick = now;
            frame++;
            Input.ClearEdges();
            if (inputs.Count > 0) inputs.Dequeue()();
            foreach (var b in pendingStart.ToArray())
            {
                if (!b.live || b.started) continue;
                b.started = true;
                pendingStart.Remove(b);
                lastActivity = frame;
                b.Call("Start");
            }
            // This loop calls Update but no FixedUpdate or LateUpdate, which Unity's player loop
            // also calls each frame.
            foreach (var b in live.ToArray()) if (b.live && b.started) b.Call("Update");
            foreach (var c in coroutines.ToArray()) if (!c.done && c.lastFrame != frame && Ready(c)) Step(c);
            coroutines.RemoveAll(c => c.done);
            var due = doomed.Where(d => d.due <= Time.time).ToList();
            doomed.RemoveAll(d => d.due <= Time.time);
            foreach (var d in due) DestroyNow(d.target);
        }

        /// <summary>Ticks (5 ms apart) until the condition holds or the timeout passes; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds)
        {
            var end = Now + timeoutSeconds;
            while (!condition())
            {
                if (Now >= end) return condition();
                Tick();
                Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>
        /// Ticks until the scene is quiet: no routine waits on an async operation or custom yield or is
        /// about to resume (routines waiting out seconds don't count), no input is pending and nothing
        /// started in the last frames. Returns whether it got there.
        /// </summary>
        public static bool RunUntilQuiet(double timeoutSeconds = 15)
        {
            Tick();
            return RunUntil(() => frame - lastActivity >= 3 && inputs.Count == 0 && !pendingStart.Any(b => b.live)
                && !coroutines.Any(c => !c.done && (c.waitFor is AsyncOperation || c.waitFor is CustomYieldInstruction || Ready(c))),
                timeoutSeconds);
        }

        /// <summary>Destroys every object (DontDestroyOnLoad ones too) and clears all player state.</summary>
        public static void Reset()
        {
            for (int pass = 0; pass < 4 && roots.Count > 0; pass++)
                foreach (var g in roots.ToArray()) DestroyNow(g);
            roots.Clear();
            live.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            doomed.Clear();
            inputs.Clear();
            Input.Reset();
            Resources.Reset();
            Screen.Reset();
            EventSystem.current = null;
            Time.time = Time.deltaTime = 0;
            lastTick = -1;
            frame = lastActivity = 0;
        }

        internal static void QueueDestroy(Object target, float delay) => doomed.Add((target, Time.time + delay));

        internal static void DestroyNow(Object target)
        {
            if (target == null) return;
            if (target is GameObject g)
            {
                var all = GameObject.Walk(g).ToList();
                foreach (var b in all.SelectMany(x => x.components.OfType<MonoBehaviour>()).ToList()) Disable(b);
                foreach (var c in all.SelectMany(x => x.components).ToList()) Kill(c);
                g.transform.Detach();
                foreach (var x in all) x.destroyed = true;
            }
            else if (target is Transform)
                Debug.LogError("Destroying the transform component is not permitted.");
            else if (target is Component c)
            {
                if (c is MonoBehaviour b) Disable(b);
                Kill(c);
                c.gameObject.components.Remove(c);
            }
            else target.destroyed = true;
        }

        static void Disable(MonoBehaviour b)
        {
            StopCoroutines(b, null);
            if (!b.live) return;
            b.live = false;
            live.Remove(b);
            b.Call("OnDisable");
        }

        static void Kill(Component c)
        {
            if (c is MonoBehaviour b)
            {
                pendingStart.Remove(b);
                if (b.awoken) b.Call("OnDestroy");
            }
            c.destroyed = true;
        }

        /// <summary>Brings the scripts of the subtree in line with its activity (Awake, OnEnable, OnDisable).</summary>
        internal static void SyncTree(GameObject g)
        {
            foreach (var b in GameObject.Walk(g).SelectMany(x => x.components.OfType<MonoBehaviour>()).ToList()) b.Sync();
        }

        internal static Coroutine Start(Coroutine c)
        {
            coroutines.Add(c);
            lastActivity = frame;
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines) if (ReferenceEquals(c.owner, owner) && (which == null || which(c))) c.done = true;
        }

        static bool Ready(Coroutine c) => c.waitFor switch
        {
            WaitForSeconds _ => Time.time >= c.resumeAt,
            Coroutine other => other.done,
            AsyncOperation op => op.isDone,
            CustomYieldInstruction y => !y.keepWaiting,
            _ => true,
        };

        // Runs the routine (and the routines it yields) until it waits on something or ends.
        static void Step(Coroutine c)
        {
            c.lastFrame = frame;
            while (!c.done)
            {
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                if (e.Current is System.Collections.IEnumerator nested && !(nested is CustomYieldInstruction))
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitFor = e.Current;
                if (c.waitFor is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        /// <summary>Runs the commands read one a line until quit or the end, letting the scene settle before each.</summary>
        public static void Run(TextReader input)
        {
            RunUntilQuiet();
            for (string line; (line = input.ReadLine()) != null;)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.Out.WriteLine("> " + line);
                if (!Execute(line)) return;
                RunUntilQuiet();
            }
        }

        /// <summary>
        /// Applies one command: click PATH, type PATH TEXT, tap X Y, send OBJECT METHOD TEXT, screen,
        /// wait SECONDS, quit. Returns false for quit.
        /// </summary>
        public static bool Execute(string command)
        {
            var args = command.Trim().Split(' ', 2);
            var rest = args.Length > 1 ? args[1].Trim() : "";
            var two = rest.Split(' ', 2);
            string Arg(int i) => i < two.Length ? two[i] : "";
            try
            {
                switch (args[0])
                {
                    case "click":
                        var button = Target<Button>(rest);
                        // Invokes onClick directly, with no pointer event or raycast, so an
                        // element drawn over the button cannot block the click. In Unity, the
                        // EventSystem sends the click to the topmost raycast target.
                        if (button != null) button.onClick.Invoke();
                        break;
                    case "type":
                        var field = Target<InputField>(Arg(0));
                        if (field != null) { field.text = Arg(1); field.onEndEdit.Invoke(Arg(1)); }
                        break;
                    case "tap":
                        if (!float.TryParse(Arg(0), NumberStyles.Float, CultureInfo.InvariantCulture, out var x) || !float.TryParse(Arg(1), NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                        { Console.Out.WriteLine("usage: tap X Y"); break; }
                        inputs.Enqueue(() => { Input.mousePosition = new Vector3(x, y, 0); Input.down[0] = Input.held[0] = true; });
                        inputs.Enqueue(() => { Input.held[0] = false; Input.up[0] = true; });
                        break;
                    case "send":
                        var target = GameObject.Find(Arg(0));
                        var call = Arg(1).Split(' ', 2);
                        if (target == null) Console.Out.WriteLine("no active object " + Arg(0));
                        else target.SendMessage(call[0], call.Length > 1 ? call[1] : "");
                        break;
                    case "screen":
                        foreach (var root in roots.ToArray()) Print(root, 0);
                        break;
                    case "wait":
                        if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) { Console.Out.WriteLine("usage: wait SECONDS"); break; }
                        var end = Now + seconds;
                        RunUntil(() => Now >= end, seconds + 1);
                        break;
                    case "quit":
                        return false;
                    default:
                        Console.Out.WriteLine($"unknown command: {args[0]} (click, type, tap, send, screen, wait, quit)");
                        break;
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        // The component a command acts on, or null (with a message) when it is missing, inactive or not interactable.
        static T Target<T>(string path) where T : Selectable
        {
            var go = GameObject.Find(path) ?? GameObject.Find(path, true);
            var s = go == null ? null : go.GetComponent<T>();
            var why = go == null ? "not found" : s == null ? "has no " + typeof(T).Name : !go.activeInHierarchy ? "is inactive"
                : !s.interactable || !s.enabled ? "is not interactable" : null;
            if (why == null) return s;
            Console.Out.WriteLine($"ignored: {path} {why}");
            return null;
        }

        static void Print(GameObject g, int depth)
        {
            if (!g.activeSelf) return;
            var parts = new List<string> { g.name };
            static string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
            static string Size(float w, float h) => $"{Mathf.RoundToInt(w)}x{Mathf.RoundToInt(h)}";
            foreach (var c in g.components)
                switch (c)
                {
                    case Text t: parts.Add("text " + Quote(t.text)); break;
                    case InputField f: parts.Add("input " + Quote(f.text)); break;
                    case Button b: parts.Add(b.interactable ? "button" : "button (not interactable)"); break;
                    case LlockhamIndustries.Decals.ProjectionRenderer d:
                        parts.Add(FormattableString.Invariant($"decal {d.transform.localScale.x:0.####}x{d.transform.localScale.y:0.####}")); break;
                    case Image i: parts.Add("image " + (i.sprite != null ? Size(i.sprite.rect.width, i.sprite.rect.height) : "none")); break;
                    case Renderer r:
                        foreach (var m in r.sharedMaterials)
                        {
                            if (m == null) { parts.Add("material none"); continue; }
                            Color32 k = m.color;
                            var tex = m.mainTexture;
                            parts.Add($"material #{k.r:X2}{k.g:X2}{k.b:X2}{k.a:X2} texture " + (tex != null ? Size(tex.width, tex.height) : "none"));
                        }
                        break;
                }
            Console.Out.WriteLine(new string(' ', depth * 2) + string.Join("  ", parts));
            foreach (var child in g.transform.children.ToArray()) Print(child.gameObject, depth + 1);
        }
    }
}
