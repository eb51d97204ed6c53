/*
 * Two frame-driven machines that run one callback per Update and let its return value pick the
 * next callback. StateProcess keys callbacks by name and gives each registered state PARAM_COUNT
 * bool flags and a string slot, which are wiped when the machine moves on from that state. Reset
 * must set a start state before Update does anything, and a Reset also makes the next Update keep
 * the state it set instead of the callback's return. StepProcess follows the same pattern with an
 * indexed list of callbacks and two bool lists with one entry per step.
 */
using UnityEngine;
using System.Collections.Generic;

public class StateProcess
{
    /// <summary>
    /// Number of one-shot flags that RegisterState gives each state in BoolParams.
    /// </summary>
    public const int PARAM_COUNT = 10;
    protected bool mFinished = false;
    protected float mCurStateElapsedTime = 0f;
    protected bool _ignoreTimeScale;
    protected bool _stateForceChanged;
    protected Dictionary<string, StateFunction> mStateDic = new Dictionary<string, StateFunction>();

    public Dictionary<string, StateFunction> StateDic
    {
        get
        {
            return mStateDic;
        }
    }

    // default state
    protected string mCurrentState = string.Empty;
    protected string mLastState = string.Empty;

    // very common usage, for flag whether we need to play effects for skills 
    // since some skill can cost enormous resources to preload the effects, 
    // so this feature is used to preload effects when we actuall use the skill
    public Dictionary<string, List<bool>> BoolParams = new Dictionary<string, List<bool>>();
    public Dictionary<string, string> StrParams = new Dictionary<string, string>();

    /// <summary>
    /// Holds the state-elapsed time of the most recent successful Flag call; neither Clear nor
    /// Reset restores it.
    /// </summary>
    protected float mLastFlagTime = 9999f;

    public StateProcess(bool ignoreTimeScale = false)
    {
        _ignoreTimeScale = ignoreTimeScale;
    }

    public delegate string StateFunction(StateProcess owner);

    /// <summary>
    /// Returns true only the first time an index is set during the current stay in a state, so
    /// callers can fire a one-off action. Later calls return false until the flags are wiped on a
    /// state change or by Reset. The index must be below PARAM_COUNT and the current state must be
    /// registered.
    /// </summary>
    public bool Flag(int index)
    {
        if (!CurBool[index])
        {
            CurBool[index] = true;
            mLastFlagTime = mCurStateElapsedTime;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Throws KeyNotFoundException if the current state was never registered, including the empty
    /// state left by Clear.
    /// </summary>
    public List<bool> CurBool
    {
        get
        {
            return BoolParams[mCurrentState];
        }
    }

    public string CurStr
    {
        get
        {
            return StrParams[mCurrentState];
        }
        set
        {
            StrParams[mCurrentState] = value;
        }
    }

    public float LastFlagTime
    {
        get
        {
            return mLastFlagTime;
        }
    } 

    public bool Finished
    {
        get
        {
            return mFinished;
        }
        set
        {
            mFinished = value;
        }
    }

    public float CurStateElapsedTime
    {
        get
        {
            return mCurStateElapsedTime;
        }
        set
        {
            mCurStateElapsedTime = value;
        }
    }

    public string CurrentState
    { 
        get 
        {
            return mCurrentState;
        }
        set
        {
            if (mCurrentState == "Skill15")
            {
                Debug.LogError(121);
            }
            mCurrentState = value;
        } 
    }

    public string LastState
    {
        get
        {
            return mLastState;
        }
    }

    public void Clear()
    {
        mStateDic.Clear();
        BoolParams.Clear();
        StrParams.Clear();
        mCurrentState = mLastState = string.Empty;
        Finished = false;
        mCurStateElapsedTime = 0f;
        _stateForceChanged = false;
    }

    /// <summary>
    /// Sets both the current and last state and wipes the flags and strings of every state without
    /// removing any registrations. Setting _stateForceChanged makes the next Update run the state's
    /// callback but ignore its return value once, so a Reset made from inside a callback is not
    /// overwritten by that callback's result.
    /// </summary>
    public void Reset(string state)
    {
        mCurrentState = mLastState = state;
        var keys = new List<string>(BoolParams.Keys);
        foreach (var key in keys)
        {
            for (int i = 0; i < BoolParams[key].Count; i++)
            {
                BoolParams[key][i] = false;
            }
        }
        keys = new List<string>(StrParams.Keys);
        foreach (var key in keys)
        {
            StrParams[key] = string.Empty;
        }
        Finished = false;
        CurStateElapsedTime = 0f;
        _stateForceChanged = true;
    }

    /// <summary>
    /// Registering a name again replaces its callback and resets its flags and string.
    /// </summary>
    public void RegisterState(string state, StateFunction func)
    {
        mStateDic[state] = func;
        BoolParams[state] = new List<bool>(PARAM_COUNT);
        for (int i = 0; i < PARAM_COUNT; ++i)
        {
            BoolParams[state].Add(false);
        }
        StrParams[state] = string.Empty;
    }

    public void Update()
    {
        if (Finished)
            return;

        int stateNumber = mStateDic.Count;

        // do nothing if there's no state at all
        if (stateNumber == 0)
            return;
        if (string.IsNullOrEmpty(mCurrentState))
        {
            Debug.LogError("please reset the original state before update");
            return;
        }
        // The callback runs once per Update and returns the name of the state to run next;
        // returning its own name stays in that state.
        string nextState = mStateDic[mCurrentState](this);
        // On a change, the elapsed time, flags and string of the state current at this point are
        // cleared, so a later return to it starts fresh. For example, leaving a state with flag 0
        // set means Flag(0) succeeds again the next time that state runs.
        if (nextState != mCurrentState)
        {
            CurStateElapsedTime = 0f;
            for (int i = 0; i < BoolParams[mCurrentState].Count; i++)
            {
                BoolParams[mCurrentState][i] = false;
            }
            StrParams[mCurrentState] = string.Empty;
            mLastState = mCurrentState;
        }
        else
        {
            // Elapsed time grows only while the state repeats, so a callback sees zero on the
            // first frame it runs after a change.
            if (!_ignoreTimeScale)
                CurStateElapsedTime += Time.deltaTime;
            else
                CurStateElapsedTime += Time.unscaledDeltaTime;
        }

        // update to next state
        if (!mStateDic.ContainsKey(nextState))
        {
            Debug.LogError("erro state function in State Process， step: " + mCurrentState + "ret:" + nextState + " len:" + stateNumber);
            return;
        }

        // After a Reset the forced state is kept for this frame and the flag is consumed, so later
        // updates follow the callbacks again.
        if (!_stateForceChanged)
        {
            mCurrentState = nextState;
        }
        _stateForceChanged = false;
    } 
}

/// <summary>
/// Same pattern as StateProcess, but states are indices into mStepList and RegisterFunction adds
/// one Bool1 and one Bool2 entry per step, so step index i matches flag index i.
/// </summary>
public class StepProcess
{
    public delegate int StepFunction(StepProcess owner);

    protected int mCurrentStep = 0;
    protected int mLastStep = 0;
    protected bool mFinished = false;

    protected float mCurStepElapsedTime = 0f;

    // condition handle 
    public List<StepFunction> mStepList = new List<StepFunction>();

    // very common usage, for flag whether we need to play effects for skills 
    // since some skill can cost enormous resources to preload the effects, 
    // so this feature is used to preload effects when we actuall use the skill
    public List<bool> Bool1 = new List<bool>();
    public List<bool> Bool2 = new List<bool>();

    public StepProcess()
    {
    }

    public bool Finished
    {
        get
        {
            return mFinished;
        }
        set
        {
            mFinished = value;
        }
    }

    public float CurStepElapsedTime
    {
        get
        {
            return mCurStepElapsedTime;
        }
        set
        {
            mCurStepElapsedTime = value;
        }
    }

    public int CurrentStep
    { 
        get 
        {
            return mCurrentStep;
        }

        set
        {
            mCurrentStep = value;
        }
    }

    public void Clear()
    {
        mStepList.Clear();
        Bool1.Clear();
        Bool2.Clear();
        mCurrentStep = mLastStep = 0;
        Finished = false;
        CurStepElapsedTime = 0f;
    }

    /// <summary>
    /// Unlike StateProcess.Reset, this does not force the next transition; the step given is run
    /// and obeyed on the next Update.
    /// </summary>
    public void Reset(int step = 0)
    {
        mCurrentStep = mLastStep = step;
        for (int i = 0; i < Bool1.Count; i++)
            Bool1[i] = false;
        for (int i = 0; i < Bool2.Count; i++)
            Bool2[i] = false;
        Finished = false;
        CurStepElapsedTime = 0f;
    }

    public void RegisterFunction(StepFunction func)
    {
        mStepList.Add(func);
        Bool1.Add(false);
        Bool2.Add(false);
    }

    public void Update()
    {
        if (Finished)
            return;

        int stepNum = mStepList.Count;

        // do nothing if there's no state at all
        if (stepNum == 0)
            return;

        // mCurrentStep must be a valid index into mStepList; the step callback returns the index
        // to run next.
        int nextStep = mStepList[mCurrentStep](this);
        // Unlike StateProcess, the flags are not cleared on a step change, and elapsed time always
        // uses scaled Time.deltaTime.
        if (nextStep != mCurrentStep)
        {
            mCurStepElapsedTime = 0f;
        }
        else
        {
            mCurStepElapsedTime += Time.deltaTime;
        }

        // A negative result or one above the step count is logged and the current step is kept, so
        // the same callback runs again on the next frame.
        if (nextStep > stepNum || nextStep < 0)
        {
            Debug.LogError("erro step function in Step Process， step: " + mCurrentStep + "ret:" + nextStep + " len:" + stepNum);
            return;
        }
        // update to next state
        mCurrentStep = nextStep;
    }
}
