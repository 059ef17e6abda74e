/*
 * Adds two gameplay and menu tweaks through Everest hooks that Load registers and Unload removes.
 * When a player's boost ends, a sprite from the bank built in LoadContent is spawned and follows
 * the player until its animation reaches "dead". Chapter panel options swap the "areaselect/tab"
 * texture path for a custom one when the panel's level set is "Velvet/Donker19", using the
 * remembered panel in `recent` when none is current.
 */
using Monocle;
using MonoMod.Cil;
using Celeste;
using System;
using Celeste.Mod;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.VelvetCodeSupplement
{
    //Sprite object that spawns at a player position
    public class AttachedSprite : Entity
    {
        Sprite sprite;
        Player player;

        public AttachedSprite(string id, Player player) : base(player.Position)
        {
            Depth = -100;
            // Relies on spriteBank already being built by LoadContent.
            Add(sprite = VelvetModule.spriteBank.Create(id));
            sprite.Play("melt");
            sprite.RenderPosition = player.TopCenter;
            this.player = player;
        }
        public override void Update()
        {
            base.Update();
            // Screen Y grows downward, so subtracting (0, 6) places the sprite six pixels above
            // the player's top center on every frame after the first.
            sprite.RenderPosition = player.TopCenter - 6 * Vector2.UnitY;
            // Removal depends on the sprite definition eventually switching to an animation with
            // the id "dead".
            if (sprite.CurrentAnimationID.Equals("dead"))
            {
                RemoveSelf();
            }
        }

    }

    public partial class VelvetModule : EverestModule
    {
        public static VelvetModule Instance;

        /// <summary>
        /// Caches the last chapter panel found so the tab lookup still has an area when no panel is
        /// current or the scene isn't the overworld.
        /// </summary>
        private OuiChapterPanel recent;

        public static SpriteBank spriteBank;

        public VelvetModule()
        {
            Instance = this;

        }

        public override void Load()
        {
            IL.Celeste.OuiChapterPanel.Option.ctor += VelvetCustomTag;
            On.Celeste.Player.BoostEnd += CreamHat;
        }

        public override void Initialize()
        {

        }

        public override void LoadContent(bool firstLoad)
        {
            spriteBank = new SpriteBank(GFX.Game, "Graphics/VelvetXmls/Sprites.xml");
        }

        public override void Unload()
        {
            IL.Celeste.OuiChapterPanel.Option.ctor -= VelvetCustomTag;
            On.Celeste.Player.BoostEnd -= CreamHat;
        }

        private void CreamHat(On.Celeste.Player.orig_BoostEnd orig, Player self)
        {
            // The original boost end runs first, so the sprite spawns only after that method has
            // run.
            orig(self);
            self.Scene.Add(new AttachedSprite("creamHat", self));
        }

        private void VelvetCustomTag(ILContext il)
        {
            //change the areaselect/tab tag to a custom one as needed
            ILCursor cursor = new ILCursor(il);
            // Moving after each match leaves the loaded string on the stack, where the delegate
            // takes it and pushes a replacement.
            while (cursor.TryGotoNext(MoveType.After,
            instr => instr.MatchLdstr("areaselect/tab")))
            {
                cursor.EmitDelegate<Func<string, string>>(delegate (string s)
                {
                    if (TryGetChapterPanel(out OuiChapterPanel panel))
                    {
                        if (panel.Area.LevelSet == "Velvet/Donker19")
                        {
                            return "areaselect/Velvet/tab";
                        }
                    }
                    else if(recent != null)
                    {
                        if (recent.Area.LevelSet == "Velvet/Donker19")
                        {
                            return "areaselect/Velvet/tab";
                        }
                    }
                    // Any other level set keeps the original tab path.
                    return s;
                });
            }
        }

        private bool TryGetChapterPanel(out OuiChapterPanel panel)
        {
            Overworld overworld = Engine.Scene as Overworld;
            if (overworld != null)
            {
                // Current is checked before Next, and whichever panel matches is also stored in
                // recent.
                if (overworld.Current is OuiChapterPanel current)
                {
                    recent = panel = current;
                    return true;
                }
                if (overworld.Next is OuiChapterPanel next)
                {
                    recent = panel = next;
                    return true;
                }
            }
            else if(recent != null)
            {
                panel = recent;
                return true;
            }
            panel = null;
            return false;
        }
    }

}
