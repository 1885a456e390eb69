/*
 * Base for HUD dialogs that follow a game session's state: Init subscribes to state changes, each
 * change shows or hides the object and calls OnActivated or OnDeactivated, and OnDestroy
 * unsubscribes.
 */
using UnityEngine;
using com.torvinex.pangolin.cms.logic;
using com.torvinex.pangolin.model;

public abstract class BaseHUD : BaseDialog {

    public GameSessionModel GameSession { get; protected set; }

    public virtual void Init( GameSessionModel gameSession ) {

        GameSession = gameSession;

        GameSession.OnStateChanged.AddListener( OnStateChange );
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        // GameSession stays null if Init was never called, so there is then nothing to
        // unsubscribe.
        if( GameSession != null ){
            GameSession.OnStateChanged.RemoveListener( OnStateChange );
        }
    }

    public abstract bool IsRequiredState( GameSessionModel.GameState state );

    protected virtual void OnStateChange( GameSessionModel.GameState newState ) {

        bool shouldShow = IsRequiredState( newState );

        gameObject.SetActive( shouldShow );

        // OnDeactivated runs on every non-matching state change, even when the object was already
        // hidden.
        if( shouldShow ){
            OnActivated();
        } else {
            OnDeactivated();
        }
    }

    public abstract void OnActivated();

    public virtual void OnDeactivated() {

    }
}
