using UnityEngine;

/**
 * Scenario State - Set Person to wander if he does not have an interest
 */
public class WanderState : BaseScenarioState
{
	public override void Init(ScenarioManager manager)
	{
		base.Init(manager);

		// determine who the person is, if there is one
		BasePerson person = BasePerson.GetAvailablePerson();
		
		// cause the person to wander about if not interested in anything
		if (person != null && person.InterestTarget == null)
		{
			person.StartWandering();
		}
		
		Complete(null);
	}
}
