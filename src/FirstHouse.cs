/*
 * Drives the intro house whose occupant walks out once the door is half open. The phase moves from
 * Occupied to Leaving in LateUpdate and to Left in OnLeavePath. OnLeavePath also returns the
 * occupant to normal play and dispatches the intro event; until then, taps are ignored and the
 * occupant is kept out of saving, wandering, selection and collisions. The phase is stored as JSON
 * metadata and read by Start, so a loaded Left phase skips the base setup and looks up an existing
 * person in the scene instead.
 */
using UnityEngine;

public class FirstHouse : House
{
    public enum InitialOccupantPhase
    {
        Occupied,
        Leaving,        // Occupant has just opened the door and is chatting. Occupant must walk toward the leave destination.
        Left            // Occupant has left the house
    }

    [Tooltip("Transform used to determine where person should go after he leaves the house for the first time")]
    public Transform m_leaveDest;

    [Tooltip("Time in seconds to wait before showing the 'move closer' text bubble")]
    public float m_textBubbleShowDelay = 2f;

    [Tooltip("Text bubble that this house controls")]
    public TextBubble m_textBubble;

    [System.Serializable]
    public class FirstHouseMetaData
    {
        [Tooltip("Current occupant state")]
        public InitialOccupantPhase m_currentPhase;
    }

    /// <summary>
    /// Start reads this value, so the loaded phase must already be set before Start runs for the
    /// Left branch to apply.
    /// </summary>
    protected InitialOccupantPhase m_currentPhase;
    protected BasePerson m_person;

    protected override void Start()
    {
        m_person = null;

        if (m_currentPhase == InitialOccupantPhase.Left)    // Assuming m_person already exists in the scene
            m_person = FindObjectOfType<BasePerson>();
        else
        {
            base.Start();
            // The house's own occupant is used here, while the Left branch takes the first
            // BasePerson found in the scene.
            m_person = OccupyingObject.GetComponent<BasePerson>();
        }

        if (m_person != null)
        {
            if (m_currentPhase != InitialOccupantPhase.Left)
            {
                m_person.m_shouldBeSaved = false;
                m_person.m_shouldAutoWander = false;
                m_person.m_canBeSelected = false;
                m_person.m_proximityTextBubbleEnabled = false;
                Utils.SetCollidersEnabled(m_person.gameObject, false);
            }
            // Applied in every phase, so the intro person can never be deleted and always treats
            // this house as home.
            m_person.m_canBeDeleted = false;
            m_person.m_home = gameObject;
        }
    }

    public override void OnPickedup()
    {
        base.OnPickedup();
        m_textBubble.Hide();
    }

    public override void OnPlaced()
    {
        base.OnPlaced();

        if (m_currentPhase != InitialOccupantPhase.Left)
        {
            m_textBubble.Show(m_textBubbleShowDelay);
            // At the same delay the house's bubble appears, the person's own bubble is hidden,
            // unless the occupant has left by then.
            LeanTween.delayedCall(m_textBubbleShowDelay, delegate() {
                if (m_currentPhase != InitialOccupantPhase.Left)
                {
                    if (m_person != null)
                        m_person.m_textBubble.Hide();
                }
            });
        }
    }

    public override void OnTap(Vector3 inputPos)
    {
        // Taps reach the base house only after the occupant has left.
        if (m_currentPhase == InitialOccupantPhase.Left)
            base.OnTap(inputPos);
    }

    protected override void LateUpdate()
    {
        // Nothing runs, the base update included, until the house has been placed.
        if (!HasBeenPlaced) return;

        base.LateUpdate();

        if (m_currentPhase == InitialOccupantPhase.Occupied)    // Door is still opening
        {
            // The occupant starts leaving once the door passes half its open angle; with
            // m_openAngle at 90 that is 45 degrees.
            if (m_currentDoorAngle >= m_openAngle * 0.5f)
            {
                if (m_person != null)
                {
                    // Start walking to leave destination
                    m_person.InteractWith(m_leaveDest.position);
                    m_currentPhase = InitialOccupantPhase.Leaving;
                }
            }
        }
    }

    public override void OnLeavePath(GameObject pathFollower)
    {
        // Only the first arrival switches to Left; later path exits just hide the bubble and pass
        // on to the base.
        if (m_currentPhase != InitialOccupantPhase.Left)
        {
            // Reached leave dest
            m_currentPhase = InitialOccupantPhase.Left;

            // Occupant can follow paths now
            if (m_person != null)
            {
                Utils.SetCollidersEnabled(m_person.gameObject, true);
                m_person.Stop();
                m_person.m_proximityTextBubbleEnabled = false;
                m_person.m_shouldBeSaved = true;
            }

            // Need to know when the occupant exits the house so that user can tap houses
            GameplayEventManager.Dispatch(GameplayEventId.IntroPersonLeftFirstHouse);
        }
        m_textBubble.Hide();
        base.OnLeavePath(pathFollower);
    }

    #region Save/Load

    public override string GenerateMetaData()
    {
        FirstHouseMetaData data = new FirstHouseMetaData();
        data.m_currentPhase = m_currentPhase;
        return JsonUtility.ToJson(data);
    }

    public override void LoadMetaData(string metaDataString)
    {
        base.LoadMetaData(metaDataString);

        // An empty string keeps the current phase after base loading.
        if (!string.IsNullOrEmpty(metaDataString))
        {
            FirstHouseMetaData data = JsonUtility.FromJson<FirstHouseMetaData>(metaDataString);
            m_currentPhase = data.m_currentPhase;
        }
    }

    #endregion
}
