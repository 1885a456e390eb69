/*
 * Shows the radio manager's current track name, artist and station icon, and passes next, previous
 * and play/pause presses on to the manager. Start draws the current state once and then subscribes
 * to the track and station change events. OnDestroy removes the same handlers, so the manager is
 * left holding no reference to a destroyed widget.
 */
using UnityEngine;
using TorviNex.UnityCommon;
using MelvaRa;
using UnityEngine.UI;

public class RadioWidget : MonoBehaviour {

    public Text RadioTrack;
    public Text RadioArtist;

    public Image RadioStationIcon;

    public Sprite Play;
    public Sprite Pause;

    public Image PlayPauseButton;

    public Pop NextPop;
    public Pop PrevPop;
    public Pop PlayPop;

    protected void Start()
    {
        TrackChanged(App.Instance.RadioManager.CurrentTrack);
        StationChanged(App.Instance.RadioManager.CurrentStation);

        App.Instance.RadioManager.OnTrackChanged.AddListener(TrackChanged);
        App.Instance.RadioManager.OnStationChanged.AddListener(StationChanged);
    }

    protected void OnDestroy()
    {
        App.Instance.RadioManager.OnTrackChanged.RemoveListener(TrackChanged);
        App.Instance.RadioManager.OnStationChanged.RemoveListener(StationChanged);
    }

    public void Radio_Next(){
        App.Instance.RadioManager.NextTrack();
        NextPop.PopBegin(true);
    }

    public void Radio_Prev(){
        App.Instance.RadioManager.PrevTrack();
        PrevPop.PopBegin(true);
    }

    public void Radio_Play(){
        App.Instance.RadioManager.PlayPause();
        // The sprite is chosen after PlayPause so that it matches the new state: the Play icon
        // shows while the radio is paused and Pause while it plays.
        PlayPauseButton.sprite = App.Instance.RadioManager.IsPaused ? Play : Pause;
        PlayPop.PopBegin(true);
    }

    /// <summary>
    /// A null track or station leaves the labels and icon as they were.
    /// </summary>
    void TrackChanged(Track track){
        if(track == null)
            return;

        if(RadioTrack != null)
            RadioTrack.text = track.Name;

        if(RadioArtist != null)
            RadioArtist.text = track.Artist;
    }

    void StationChanged(Station station){
        if(station == null)
            return;
        
        if(RadioStationIcon != null)
            RadioStationIcon.sprite = station.Icon;
    }
}
