// Does Everest's part.
#:project ../src/Code/VelvetCodeSupplement.csproj
#:property PublishAot=false
using Celeste;
using Celeste.Mod.VelvetCodeSupplement;
using Monocle;

// Runs the mod's load, initialize and content steps, then prints a chapter panel option's tab
// background and a player scene before and after one update, and unloads the mod.
VelvetModule module = new();
module.Load();
module.Initialize();
module.LoadContent(true);
// Needs at least one command-line argument for the level set.
Engine.Scene = new Overworld { Current = new OuiChapterPanel { Area = new AreaKey { LevelSet = args[0] } } };
Console.WriteLine("chapter panel tab: " + new OuiChapterPanel.Option().Bg);
Scene scene = new();
Player player = new(default);
scene.Add(player);
player.BoostEnd();
Console.WriteLine("after the boost: " + scene.Entities[^1]);
scene.Update();
Console.WriteLine("one update on: " + scene.Entities[^1]);
module.Unload();
