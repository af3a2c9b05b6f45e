using UnityEngine;

//CLASSE DELLA PALLA
public class BallScript : MonoBehaviour
{
    public bool ballInPlay;                     //la palla è in gioco
    /// <summary>
    /// Set to 300 for every ball the host builds.
    /// </summary>
    public float ballInitialVelocity;           //spinta iniziale della palla
}
