using UnityEngine;
namespace EventRental
{
    // The kerbside counter where collecting and returning customers arrive by car, walk to
    // the handover and drive away again.
    public sealed class PickupBay:MonoBehaviour
    {
        public Transform vehicle,trailer,customer,leftLeg,rightLeg;
        public GameObject[] bodies,stagedCases;
        public GameObject folder,privateJacket,companyJacket;
        public Transform handover;
        readonly Vector3 exitRoad=new Vector3(21,.055f,-9.75f),parked=new Vector3(-5.88f,.055f,-3.83f),pavement=new Vector3(-5.84f,.08f,-2.91f);
        float departure=-1,arrivalUntil;
        // A copy of a staged case that a returning customer carries or the trailer holds.
        GameObject returnCase;Vector3 exitStart,customerStart;Quaternion exitFacing;
        public bool AtCounter{get;private set;}
        public CollectionVehicle DisplayedVehicle{get;private set;}
        public Booking Visitor{get;private set;}
        public bool Returning{get;private set;}
        /// <summary>
        /// Display needs at least one staged case here, because the case a returning customer
        /// carries is cloned from the first one.
        /// </summary>
        void Awake(){returnCase=Object.Instantiate(stagedCases[0],transform);returnCase.name="Flightcase van retourklant";returnCase.SetActive(false);}
        // Hide the car, the customer and the staged cases and forget the current visitor.
        public void ResetBay()
        {
            departure=-1;Visitor=null;Returning=false;AtCounter=false;
            vehicle.gameObject.SetActive(false);customer.gameObject.SetActive(false);
            if(returnCase)returnCase.SetActive(false);
            foreach(GameObject caseBox in stagedCases)caseBox.SetActive(false);
        }
        // The customer steps back to the pavement; the car then pulls away from the kerb.
        public void Leave()
        {
            // Do nothing when no car is shown or one is already leaving, so a second call cannot
            // restart the exit from mid-curve.
            if(!vehicle.gameObject.activeSelf||departure>=0)return;
            // Record the current poses so the exit curve and the walk back start exactly where the
            // car and customer stand.
            exitStart=vehicle.position;exitFacing=vehicle.rotation;customerStart=customer.position;
            departure=0;AtCounter=false;
            if(returnCase)returnCase.SetActive(false);
        }
        // One counter serves both collections and returns. Arrivals wait while another car is
        // leaving so two vehicles never overlap on the same kerb.
        public void Display(Booking outgoing,Booking due,float minute,int returnMinute,float dt,bool restore=false)
        {
            // Only a pickup booking can send a collecting customer.
            if(outgoing!=null&&!outgoing.IsPickup)outgoing=null;
            // The shown visitor leaves as soon as it no longer matches the booking it was chosen
            // from.
            if(Visitor!=null&&(Returning?Visitor!=due:Visitor!=outgoing))Leave();
            bool awaitingInspection=due!=null&&due.Stage==Stage.Inspection;
            // A new visitor is chosen only once the bay is empty and no car is still pulling out.
            if(Visitor==null&&departure<0)
            {
                // A due return outranks a later collection.
                bool showReturn=due!=null&&(awaitingInspection||returnMinute-minute<=21);
                bool showPickup=outgoing!=null&&outgoing.PickupMinute-minute<=21;
                // Example: a return due at minute 600 and a pickup at minute 610 show the
                // returning customer first.
                Returning=showReturn&&(awaitingInspection||!showPickup||returnMinute<=outgoing.PickupMinute);
                Visitor=Returning?due:showPickup?outgoing:null;
                if(Visitor!=null)
                {
                    float remaining=(Returning?returnMinute:Visitor.PickupMinute)-minute;
                    // A new visitor drives the full approach unless restored or already being inspected.
                    arrivalUntil=awaitingInspection?0:restore?Mathf.Clamp(remaining,0,21):21;
                    DisplayedVehicle=Visitor.Vehicle;
                    // The bodies array is ordered like CollectionVehicle.
                    for(int i=0;i<bodies.Length;i++)bodies[i].SetActive(i==(int)Visitor.Vehicle);
                    folder.SetActive(Visitor.IsBusiness);
                    privateJacket.SetActive(!Visitor.IsBusiness);companyJacket.SetActive(Visitor.IsBusiness);
                }
            }
            // One staged case per item loaded for the outgoing booking.
            int staged=0;
            if(outgoing!=null)staged=outgoing.Loaded[0]+outgoing.Loaded[1]+outgoing.Loaded[2];
            // A returning customer at the counter shows the cases that are not yet inspected.
            if(Returning&&Visitor!=null&&departure<0&&AtCounter)staged=Visitor.Kit[0]+Visitor.Kit[1]+Visitor.Kit[2]-Visitor.InspectedCount;
            for(int i=0;i<stagedCases.Length;i++)
                if(stagedCases[i].activeSelf!=(i<staged))stagedCases[i].SetActive(i<staged);
            if(departure>=0)
            {
                // Give the customer a beat to step away from the bonnet before the car pulls out.
                departure+=dt;
                // If the customer is already hidden, the car pulls out straight away.
                if(departure<1.1f&&customer.gameObject.activeSelf)
                {
                    Person(Vector3.Lerp(customerStart,pavement,departure/1.1f),
                        pavement-customerStart,departure*13,true);
                }
                else
                {
                    customer.gameObject.SetActive(false);
                    // The drive runs 6 seconds after the 1.1-second walk. At departure 4.1, p is
                    // 0.5.
                    float p=Mathf.Clamp01((departure-1.1f)/6);
                    // The second control point lies 3 units ahead of the car's nose, so it pulls
                    // forward out of the spot.
                    Drive(exitStart,exitStart+exitFacing*Vector3.forward*3,new Vector3(1,.055f,-10.1f),exitRoad,p);
                    // ResetBay sets departure back to -1, which lets the next visitor be chosen.
                    if(p>=1)ResetBay();
                }
                return;
            }
            if(Visitor==null)return;
            float remainingMinutes=(Returning?returnMinute:Visitor.PickupMinute)-minute;
            // 21 story minutes are a short arrival animation on the game's fast clock.
            arrivalUntil=Mathf.Max(0,arrivalUntil-dt*Season.DayMinutes/Season.RealSecondsPerDay);
            // Taking the larger value keeps a visitor due now from arriving before the animation
            // ends. A pending inspection puts the visitor at the counter at once.
            float effective=Returning&&awaitingInspection?0:Mathf.Max(remainingMinutes,arrivalUntil);
            AtCounter=effective<=0;
            bool appear=effective<=21;
            if(vehicle.gameObject.activeSelf!=appear)vehicle.gameObject.SetActive(appear);
            if(!appear)return;
            // The car drives from effective 21 down to 5 and is parked from then on. At 13 it is
            // halfway.
            float approach=Mathf.Clamp01((21-effective)/16f);
            Drive(new Vector3(-24,.055f,-9.75f),new Vector3(-11.5f,.055f,-10f),
                parked-Vector3.right*4f,parked,approach);
            // The customer is visible only for the last 5 minutes, after the car has parked.
            if(customer.gameObject.activeSelf!=effective<=5)customer.gameObject.SetActive(effective<=5);
            if(effective<=5)
            {
                // At 5 minutes the customer stands on the pavement. At 0 they are at the door,
                // face forward and stop walking.
                float a=Mathf.Clamp01((5-effective)/5);
                Vector3 door=handover.position+new Vector3(-.55f,.075f,-.15f);
                Person(Vector3.Lerp(pavement,door,a),a<1?door-pavement:Vector3.forward,a*11,a<1);
            }
            if(returnCase&&Returning)
            {
                // The returning customer carries the case; before that it rides on the trailer.
                bool carrying=effective>0&&effective<=5;
                bool onTrailer=effective>5&&DisplayedVehicle==CollectionVehicle.Aanhanger;
                returnCase.SetActive(carrying||onTrailer);
                if(carrying||onTrailer)
                {
                    Transform wanted=carrying?customer:trailer;
                    // worldPositionStays is false, so the local offsets below apply relative to
                    // the new parent.
                    if(returnCase.transform.parent!=wanted)returnCase.transform.SetParent(wanted,false);
                    returnCase.transform.localRotation=Quaternion.identity;
                    returnCase.transform.localPosition=carrying?new Vector3(.27f,.31f,.26f):new Vector3(0,.4f,-1.46f);
                }
            }
        }

        void Drive(Vector3 a,Vector3 b,Vector3 c,Vector3 d,float t)
        {
            // Cubic Bezier point from a to d, with b and c as control points.
            float m=1-t;Vector3 p=m*m*m*a+3*m*m*t*b+3*m*t*t*c+t*t*t*d;
            // This is the curve's tangent without its factor 3. It is only used for direction.
            Vector3 heading=m*m*(b-a)+2*m*t*(c-b)+t*t*(d-c);
            vehicle.SetPositionAndRotation(p,Quaternion.LookRotation(heading.normalized));
            if(DisplayedVehicle==CollectionVehicle.Aanhanger)
            {
                // Let the ball joint slightly catch; a perfectly rigid angle looks pinned.
                float delay=Mathf.Max(0,t-.08f),n=1-delay;
                Vector3 trailerHeading=n*n*(b-a)+2*n*delay*(c-b)+delay*delay*(d-c);
                trailer.rotation=Quaternion.LookRotation(trailerHeading.normalized);
            }
        }
        void Person(Vector3 at,Vector3 direction,float phase,bool walking)
        {
            // Dropping y keeps the customer upright whatever the height of the target.
            direction.y=0;customer.SetPositionAndRotation(at,Quaternion.LookRotation(direction.normalized));
            // The legs swing in opposite directions, up to 22 degrees, and stand straight when not
            // walking.
            float swing=walking?Mathf.Sin(phase)*22:0;
            leftLeg.localRotation=Quaternion.Euler(swing,0,0);rightLeg.localRotation=Quaternion.Euler(-swing,0,0);
        }
    }
}
