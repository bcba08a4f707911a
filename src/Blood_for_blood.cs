/*
 * Entity state that adds a BerserkController to its body on entry and returns to the main state on
 * its first tick.
 */
using EntityStates;

namespace RandomSkills
{
    class Blood_for_blood : BaseState
	{
		public override void OnEnter() {
			base.characterBody.gameObject.AddComponent<BerserkController>();
			base.OnEnter();
		}
		public override void FixedUpdate() {
			base.FixedUpdate();
			this.outer.SetNextStateToMain();
		}
		public override void OnExit() {
			base.OnExit();
		}
	}
}
