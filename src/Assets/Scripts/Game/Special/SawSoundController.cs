/*
 * Plays the saw sound as a small state machine on its own AudioSource, added to the unit and
 * routed to the battle mixer group. The states run from None, to Start while spinning up, to Loop
 * after the start sound finishes, to Release when the saw stops. Waits for a sound to finish run
 * as a coroutine on the owning SawBehaviour and poll isPlaying each fixed update. Each public call
 * cancels any pending wait first, so at most one wait is alive.
 */
using System;
using System.Collections;
using UnityEngine;

// Управляет звуком затухания-завода пилы - поддержка бензопил юнитов
public class SawSoundController {

    public enum State {
        None,
        Start,
        Loop,
        Release,
    }

    private SawBehaviour behaviour;
    private State currentState;
    private AudioSource source;
    private Coroutine wait;

    public void Init(SawBehaviour behaviour) {
        this.behaviour = behaviour;
        this.currentState = State.None;
        this.source = this.behaviour.BattleUnit.gameObject.AddComponent<AudioSource>();
        SoundManager.Instance.SetBattleMixerGroupToSource(this.source);
    }

    private void ChangeState(State state) {
        // Before switching to a new state while a sound is playing, PlaySaw is first called with
        // None on the same source.
        if(state != State.None && this.source.isPlaying) {
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.PlaySaw(State.None, this.source); });
        }

        this.currentState = state;
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.PlaySaw(this.currentState, this.source); });
    }

    public void SawStart() {
        this.ClearWait();

        switch(this.currentState) {
            case State.None:
                this.ChangeState(State.Start);
                this.wait = this.behaviour.StartCoroutine(
                    this.CoWait(
                        () => { this.ChangeState(State.Loop); }
                    )
                );
                break;
            case State.Start:
                // Пусть доиграет
                break;
            case State.Release:
                if(!this.source.isPlaying) {
                    // Если звук не играется (отпискали в самом конце другого звука), то начинаем накручивать заново
                    this.ChangeState(State.Start);
                    this.wait = this.behaviour.StartCoroutine(
                        this.CoWait(
                            () => { this.ChangeState(State.Loop); }
                        )
                    );
                } else {
                    // Если он ещё играется, то пусть доиграет, а потом запустим этот метод ещё раз
                    this.wait = this.behaviour.StartCoroutine(
                        this.CoWait(
                            () => { this.SawStart(); }
                        )
                    );
                }
                break;
            case State.Loop:
                // Пусть продолжает накручивать как обычно
                break;
            default:
                throw new Exception("Unexpected SawSoundController.currentState: " + this.currentState);
        }
    }

    public void SawRelease() {
        this.ClearWait();

        // A Release after a Release is ignored, and the state never returns to None, so a later
        // SawStart goes through the Release branch.
        if(this.currentState == State.None // Если ничего не делали, то и выключать ничего не требуется
           || this.currentState == State.Release) {
            return;
        }
        this.ChangeState(State.Release);
    }

    private IEnumerator CoWait(Action action) {
        // If the source is not playing at all, the action runs on the first step with no wait.
        while(this.source.isPlaying) {
            yield return WaitFor.FixedUpdate;
        }

        action();
    }

    private void ClearWait() {
        if(this.wait != null) {
            // The coroutine is stopped through the same behaviour that started it, since Unity
            // only stops coroutines on their owner.
            this.behaviour.StopCoroutine(this.wait);
            this.wait = null;
        }
    }
}
