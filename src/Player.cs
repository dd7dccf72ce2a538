/*
 * A player's pawn: it holds hit points and skills, moves each frame toward the point given to
 * Travel, and shows actions as Animator triggers. Its position is streamed through Photon, with
 * the owner writing it and the other clients reading it.
 */
using UnityEngine;

public class Player : Photon.MonoBehaviour
{
    public int hitPoint;
    public int rangedDmg = 3;
    public Skills skills;
    public bool ready;
    public int selectedCharacter;

    private Vector3? destination;

    public int maxHitPoint
    {
        // This is five times skills[3] once SetIncreases has run, so a level of 4 gives 20; before
        // that it is 0.
        get { return skills.increases[3]; }
    }

    [RPC]
    public void SetHitPoint(int hitPoint)
    {
        this.hitPoint = hitPoint;
    }

    public void Travel(Vector3 point)
    {
        destination = point;
    }

    private void Update()
    {
        if (destination != null)
        {
            // The pawn moves 5 world units per second, and the destination is kept after arrival,
            // so the pawn stays on that point.
            transform.position = Vector3.MoveTowards(transform.position, destination.Value, 5 * Time.deltaTime);
        }
    }

    public void MeleeAttack()
    {
        GetComponent<Animator>().SetTrigger("MeleeAttack");
    }

    public void RangedAttack()
    {
        GetComponent<Animator>().SetTrigger("RangedAttack");
    }

    public void Rest()
    {
        GetComponent<Animator>().SetTrigger("Rest");
    }

    public void Hurt(Vector3 from)
    {
        transform.LookAt(from);
        GetComponent<Animator>().SetTrigger("Hurt");
    }

    private void OnPhotonSerializeView(PhotonStream stream)
    {
        if (stream.isReading)
        {
            transform.position = (Vector3)stream.ReceiveNext();
        }
        else
        {
            stream.SendNext(transform.position);
        }
    }
}
