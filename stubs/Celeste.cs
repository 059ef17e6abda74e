// Stand-in for Celeste, Monocle, Everest and MonoMod's hooks: only what the mod calls.
using System.Xml.Linq;
using HarmonyLib;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;

namespace Monocle
{
    /// <summary>
    /// Imitates the engine, game, Everest and hook types the mod calls: scenes update entities and
    /// sprites, sprite banks read animation XML, and hooks are static delegates or Harmony
    /// transpilers.
    /// </summary>
    public static class Engine
    {
        public static Scene Scene;
    }

    public class Scene
    {
        public List<Entity> Entities = new();
        /// <summary>
        /// Adds at once, unlike Monocle, which queues the entity until the scene updates its lists.
        /// </summary>
        public void Add(Entity e) => (e.Scene = this).Entities.Add(e);
        public void Update() => Entities.ToList().ForEach(e => e.Update());
    }

    public class Entity
    {
        public Vector2 Position;
        public int Depth;
        public Scene Scene;
        Sprite sprite;
        public Entity(Vector2 position) => Position = position;
        public void Add(Sprite s) => sprite = s;
        public virtual void Update() => sprite?.Update();
        /// <summary>
        /// Removes at once, where Monocle queues the removal.
        /// </summary>
        public void RemoveSelf() => Scene.Entities.Remove(this);
    }

    public class Atlas { }

    //Each animation lasts one update
    public class Sprite
    {
        public Vector2 RenderPosition;
        public string CurrentAnimationID;
        internal XElement Xml;
        public void Play(string id) => CurrentAnimationID = id;
        public void Update() => CurrentAnimationID = (string)Xml.Elements().First(a => (string)a.Attribute("id") == CurrentAnimationID).Attribute("goto") ?? CurrentAnimationID;
    }

    public class SpriteBank
    {
        XElement xml;
        /// <summary>
        /// Ignores the atlas, which Monocle uses for textures.
        /// </summary>
        public SpriteBank(Atlas atlas, string xmlPath) => xml = XElement.Load(xmlPath);
        public Sprite Create(string id) => new() { Xml = xml.Element(id) };
    }
}

namespace Celeste
{
    public static class GFX
    {
        public static Atlas Game = new();
    }

    public class Player : Entity
    {
        public Player(Vector2 position) : base(position) { }
        public Vector2 TopCenter => Position - 11 * Vector2.UnitY;
        public void BoostEnd() => On.Celeste.Player.BoostEnd?.Invoke(_ => { }, this);
    }

    public struct AreaKey
    {
        public string LevelSet;
    }

    public class Overworld : Scene
    {
        public OuiChapterPanel Current, Next;
    }

    public class OuiChapterPanel
    {
        public AreaKey Area;
        public class Option
        {
            public string Bg = "areaselect/tab";
        }
    }
}

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public abstract void Load();
        public abstract void Initialize();
        public abstract void LoadContent(bool firstLoad);
        public abstract void Unload();
    }
}

namespace MonoMod.Cil
{
    public enum MoveType { After }

    public class ILContext
    {
        public delegate void Manipulator(ILContext il);
        public List<CodeInstruction> Instrs;
    }

    public class ILCursor
    {
        ILContext il;
        int index;
        public ILCursor(ILContext il) => this.il = il;
        public bool TryGotoNext(MoveType type, Func<CodeInstruction, bool> match)
        {
            int found = il.Instrs.FindIndex(index, i => match(i));
            return found >= 0 && (index = found + 1) > 0;
        }
        //A closure: Harmony would call d on a new instance of its target
        public void EmitDelegate<T>(T d) => il.Instrs.Insert(index++, CodeInstruction.CallClosure<Func<string, string>>(s => (d as Func<string, string>)(s)));
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdstr(this CodeInstruction instr, string value) => instr.LoadsConstant(value);
    }
}

namespace IL.Celeste.OuiChapterPanel
{
    public static class Option
    {
        static Harmony harmony = new("IL.Option.ctor");
        static ILContext.Manipulator manipulators;
        public static event ILContext.Manipulator ctor
        {
            add => Repatch(manipulators += value);
            remove => Repatch(manipulators -= value);
        }
        static void Repatch(ILContext.Manipulator m)
        {
            harmony.UnpatchAll(harmony.Id);
            if (m != null)
            {
                harmony.Patch(AccessTools.Constructor(typeof(global::Celeste.OuiChapterPanel.Option)), transpiler: new(typeof(Option), nameof(Transpiler)));
            }
        }
        static List<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instrs)
        {
            ILContext il = new() { Instrs = instrs.ToList() };
            manipulators(il);
            return il.Instrs;
        }
    }
}

namespace On.Celeste
{
    public static class Player
    {
        public delegate void orig_BoostEnd(global::Celeste.Player self);
        public delegate void hook_BoostEnd(orig_BoostEnd orig, global::Celeste.Player self);
        public static hook_BoostEnd BoostEnd;
    }
}
