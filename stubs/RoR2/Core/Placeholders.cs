// Stand-in for the game (RoR2): namespaces and types the plug-in's sources import (`using`,
// `using static`) without using anything in them. Each holds one empty placeholder type.
namespace RoR2.CharacterAI { internal class Placeholder { } }
namespace RoR2.ExpansionManagement { internal class Placeholder { } }
namespace RoR2.Audio { internal class Placeholder { } }
namespace RoR2.Navigation { internal class Placeholder { } }
namespace RoR2.Networking { internal class Placeholder { } }
namespace RoR2.HudOverlay { internal class Placeholder { } }
namespace RoR2.Artifacts { internal class Placeholder { } }
namespace RoR2.Items { internal class Placeholder { } }
namespace RoR2.WwiseUtils { internal class Placeholder { } }
namespace RoR2.SurvivorMannequins { public class SurvivorMannequinSlotController { } }
namespace RoR2 { public class GenericPickupController { } }
