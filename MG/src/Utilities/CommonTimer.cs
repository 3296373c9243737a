/*
 * Counts down on coroutines run by Executor.Instance. A supplied function reports the time left,
 * and each tick raises OnTick with that value and picks the next real-time wait from it. A result
 * of zero or less stops the timer, reports a zero tick and raises OnEnd. Init or
 * SetSecondsLeftFunc must supply the function before Start, Resume or ForceTick, since every tick
 * calls it.
 */
using System;
using System.Collections;
using UnityEngine;


namespace Utilities
{
public class CommonTimer
{
  public event Action OnEnd = () => { };
  public event Action<TimeSpan> OnTick = (ts) => { };

  public bool IsActive => _isActive;

  /// <summary>
  /// Seconds between ticks; every tick sets it before the wait that uses it, so its starting zero
  /// is never waited on.
  /// </summary>
  protected float _updateTime;

  protected bool _isActive;

  protected bool _shouldTick;

  private Func<TimeSpan> SecondsLeft;

  private Coroutine _timerCoroutine;

  public void Init(Func<TimeSpan> secondsLeftFunction)
  {
    SetSecondsLeftFunc(secondsLeftFunction);
  }

  public void SetSecondsLeftFunc(Func<TimeSpan> secondsLeftFunction)
  {
    SecondsLeft = secondsLeftFunction;
    // An active timer restarts and ticks at once so listeners and the pending wait follow the new function.
    if (_isActive) Restart();
  }

  public virtual void Start()
  {
    Stop();
    StartTimerCoroutine();
  }

  public void Stop()
  {
    _shouldTick = false;
    _isActive = false;
    if (_timerCoroutine != null)
    {
      Executor.Instance.StopCoroutine(_timerCoroutine);
      _timerCoroutine = null;
    }
  }

  public void Resume()
  {
    StartTimerCoroutine();
  }

  protected void Restart()
  {
    Start();
  }

  protected void StartTimerCoroutine()
  {
    // Returning here keeps Resume on a running timer from starting a second loop.
    if (_isActive) return;

    _shouldTick = true;
    _timerCoroutine = Executor.Instance.StartCoroutine(UpdateTimerCoroutine());
  }


  protected IEnumerator UpdateTimerCoroutine()
  {
    _isActive = true;

    TickTime();

    yield return new WaitForSecondsRealtime(_updateTime);

    while (_shouldTick)
    {
      TickTime();

      yield return new WaitForSecondsRealtime(_updateTime);
    }

    _isActive = false;
  }

  public void ForceTick()
  {
    TickTime();
  }

  protected virtual void TickTime()
  {
    var timeLeft = SecondsLeft();
    if (timeLeft.TotalMilliseconds <= 0)
    {
      // Stop clears _isActive first, so an OnEnd handler can start the timer again.
      Stop();

      OnTimerTick(TimeSpan.FromSeconds(0));
      TimerEnd();
      return;
    }


    OnTimerTick(timeLeft);
  }


  protected virtual void TimerEnd()
  {
    OnEnd();
  }

  protected virtual void OnTimerTick(TimeSpan timeSpan)
  {
    OnTick?.Invoke(timeSpan);
    CalcUpdateTime(timeSpan);
  }

  /// <summary>
  /// Example: 1 day 0 h left waits 30 s, 2 days waits 1 h, exactly 1 h 0 min waits 0.5 s, 3 h waits
  /// 30 s, and under an hour waits 0.5 s.
  /// </summary>
  private void CalcUpdateTime(TimeSpan timeSpan)
  {
    if (timeSpan.Days > 0)
    {
      if (timeSpan.Days == 1 && timeSpan.Hours == 0)
      {
        _updateTime = 30;
      }
      else
      {
        _updateTime = 1 * 60 * 60;
      }
    }
    else if (timeSpan.Hours > 0)
    {
      if (timeSpan.Hours == 1 && timeSpan.Minutes == 0)
      {
        _updateTime = 0.5f;
      }
      else
      {
        _updateTime = 30;
      }
    }
    else
    {
      _updateTime = 0.5f;
    }
  }
}
}
