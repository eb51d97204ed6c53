/*
 * Drives a shine shader on a UI graphic through two material floats, _SHINE_BRIGHT and
 * _SHINE_FLASH, using a state machine ticked in Update. DoBright ramps the brightness up and back
 * down. DoBrightShine does the same and then sweeps the flash value across. DoShine runs only the
 * sweep.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
  public class UIShineBright : MonoBehaviour
  {
    public Graphic Image;
    public Material ShineMat;

    protected Material _myMat;

    public float BIN_TIME = 0.2f;
    public float BOUT_TIME = 0.13f;
    public float SHINE_TIME = 0.5f;
    public float SHINE_START = -0.83f;
    public float SHINE_END = 2.35f;

    protected StateProcess _stateProcess = new StateProcess(true);

    private void Awake()
    {
      // A private copy of ShineMat, so animating this graphic leaves other users of the shared
      // material untouched.
      _myMat = Instantiate(ShineMat);
      Image.material = _myMat;
      InitState();
      SetMatFloat("_SHINE_BRIGHT", -1f);
      SetMatFloat("_SHINE_FLASH", SHINE_START);
    }

    protected bool _onlyBright;

    private void InitState()
    {
      _stateProcess.RegisterState("SBrightIn", SBrightIn);
      _stateProcess.RegisterState("SBrightOut", SBrightOut);
      _stateProcess.RegisterState("SShine", SShine);
      _stateProcess.RegisterState("SNone", SNone);
      _stateProcess.Reset("SNone");
    }

    private void SetMatFloat(string key, float value)
    {
      Image.material.SetFloat(key, value);
    }

    public string SBrightIn(StateProcess owner)
    {
      // Ramps brightness from 0 to 1 over BIN_TIME; with 0.2 s, a point 0.1 s into the state gives
      // 0.5.
      float t = owner.CurStateElapsedTime / BIN_TIME;
      SetMatFloat("_SHINE_BRIGHT", t);
      if (t >= 1f)
      {
        SetMatFloat("_SHINE_BRIGHT", 1f);
        return "SBrightOut";
      }
      return "SBrightIn";
    }

    public string SBrightOut(StateProcess owner)
    {
      float t = owner.CurStateElapsedTime / BOUT_TIME;
      SetMatFloat("_SHINE_BRIGHT", 1f - t);
      if (t >= 1f)
      {
        // After the fade-down, brightness is parked at -1 and the flash is reset before the sweep,
        // unless only the bright pulse was requested.
        if (!_onlyBright)
        {
          SetMatFloat("_SHINE_BRIGHT", -1f);
          SetMatFloat("_SHINE_FLASH", SHINE_START);
          return "SShine";
        }
        else
          return "SNone";
      }
      return "SBrightOut";
    }

    public string SShine(StateProcess owner)
    {
      float t = owner.CurStateElapsedTime / SHINE_TIME;
      // Mathf.Lerp clamps t, so the sweep ends exactly at SHINE_END; halfway through, the default
      // values give 0.76.
      float value = Mathf.Lerp(SHINE_START, SHINE_END, t);
      SetMatFloat("_SHINE_FLASH", value);
      if (t >= 1f)
      {
        return "SNone";
      }
      return "SShine";
    }

    public string SNone(StateProcess owner)
    {
      return "SNone";
    }

    public void DoShine()
    {
      Image.material = _myMat;
      SetMatFloat("_SHINE_BRIGHT", -1f);
      SetMatFloat("_SHINE_FLASH", SHINE_START);
      _stateProcess.Reset("SShine");
    }

    public void DoBrightShine()
    {
      Image.material = _myMat;
      _onlyBright = false;
      Image.material.SetFloat("_SHINE_BRIGHT", 0f);
      _stateProcess.Reset("SBrightIn");
    }

    public void DoBright()
    {
      Image.material = _myMat;
      Image.material.SetFloat("_SHINE_BRIGHT", 0f);
      _stateProcess.Reset("SBrightIn");
      _onlyBright = true;
    }

    private void Update()
    {
      _stateProcess.Update();

      if (Input.GetKeyDown(KeyCode.X))
      {
        DoBrightShine();
      }
    }
  }
}
