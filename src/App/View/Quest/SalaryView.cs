/*
 * Shows a salary chest slot that becomes claimable at the salary's endDate. A null salary shows
 * the empty icon. Otherwise Loop shows a countdown until endDate and then switches to the claim
 * icon with a badge. Loop re-runs itself after each wait, so the check repeats until the time is
 * reached.
 */
using System.Collections;
using App.Model.Chest;
using App.Service;
using App.Util;
using App.View.Common;
using UnityEngine;

namespace App.View.Quest
{
  public class SalaryView : ChestView
  {
    public void SetData(Salary salary)
    {
      _model = salary;
      init();
      if (salary == null)
      {
        SetNullIcon();
        return;
      }
      CoroutineWrapper.BeginCoroutine(Loop(), this);
    }

    IEnumerator Loop()
    {
      // Unity's overloaded equality makes a destroyed view compare equal to null, so a loop that
      // outlives its view stops here.
      if (this == null) yield break;
      if (HttpClient.ServerTimeNow >= salary.endDate)
      {
        init();
        icon.gameObject.SetActive(true);
        icon.spriteName = "oibnd00604";
        icon.atlas = new Model.Master.Item().GetAtlas(icon.spriteName);
        badge.SetActive(true);
        yield break;
      }
      unlockObject.SetActive(true);
      SetNullIcon();
      var unlockTime = unlockObject.transform.FindChild("Time").GetComponent<TextView>();
      // Waits the number of seconds RunningTime returns for endDate, then starts a fresh Loop that
      // checks the time again.
      yield return new WaitForSeconds(unlockTime.RunningTime(salary.endDate));
      CoroutineWrapper.BeginCoroutine(Loop(), this);
    }

    public Salary salary
    {
      get { return _model as Salary; }
    }
  }

}
