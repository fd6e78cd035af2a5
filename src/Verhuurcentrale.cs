/*
 * Hosts a rental-desk game in Unity's immediate-mode GUI, drawn on a fixed 1280×800 canvas that is
 * scaled and centred in the window. DepotGame sets up the camera, the save store, a click sound
 * and the Desk, then turns each OnGUI event into a Desk.Draw call. UnitySurface carries out Desk's
 * drawing calls with Unity GUI and caches colours, styles and textures. The same Draw call serves
 * both painting and click handling, and the Surface flag Painting tells the two apart.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace EventRental{
/// <summary>
/// pressedAt is the canvas point of the last left-button press; capturedButton is 0 while that
/// press is held and -1 otherwise.
/// </summary>
public sealed class DepotGame:MonoBehaviour{Desk desk;UnitySurface surface;SeasonStore store;AudioSource speaker;AudioClip tick;Vector2 pressedAt;int capturedButton=-1;
/// <summary>
/// Runs before the first scene loads and adds a host object only when neither DepotGame nor
/// GarageShift is already present.
/// </summary>
[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]static void EnsureDesk(){if(!FindFirstObjectByType<DepotGame>()&&!FindFirstObjectByType<GarageShift>())new GameObject("Verhuurcentrale").AddComponent<DepotGame>();}
/// <summary>
/// The camera renders no layers and only clears to the background colour. The tick is 1440 samples
/// at 24000 Hz, about 0.06 s, a sine wave that fades out. Desk.Save is wrapped so that SaveError
/// shows the store's message after every save.
/// </summary>
void Awake(){var camera=GetComponent<Camera>();if(!camera)camera=gameObject.AddComponent<Camera>();camera.clearFlags=CameraClearFlags.SolidColor;camera.backgroundColor=new Color32(16,36,34,255);camera.cullingMask=0;if(!FindFirstObjectByType<AudioListener>())gameObject.AddComponent<AudioListener>();QualitySettings.vSyncCount=0;Application.targetFrameRate=45;var root=Application.platform==RuntimePlatform.WindowsPlayer||Application.platform==RuntimePlatform.WindowsEditor?SeasonStore.WindowsDirectory():Application.persistentDataPath;store=new SeasonStore(root);desk=new Desk(store.Load());desk.SaveError=store.Message;desk.Save=s=>{store.Save(s);desk.SaveError=store.Message;};surface=new UnitySurface();speaker=gameObject.AddComponent<AudioSource>();tick=AudioClip.Create("Flightcase sluiting",1440,1,24000,false);var wave=new float[1440];for(int i=0;i<wave.Length;i++)wave[i]=(float)(Math.Sin(i*.208)*Math.Exp(-i/145.0)*.12);tick.SetData(wave,0);desk.ClickSound=()=>speaker.PlayOneShot(tick);}
/// <summary>
/// Maps the mouse into canvas space. For example, at 1920×1080 the scale is min(1.5, 1.35) = 1.35
/// and the origin is (96, 0).
/// </summary>
void OnGUI(){var e=Event.current;float scale=Mathf.Min(Screen.width/1280f,Screen.height/800f);if(scale<=0)return;var origin=new Vector2((Screen.width-1280f*scale)*.5f,(Screen.height-800f*scale)*.5f);var m=(e.mousePosition-origin)/scale;if(e.type==EventType.KeyDown&&e.keyCode==KeyCode.Escape){desk.Escape();e.Use();}if(e.type==EventType.MouseDown&&e.button==0){capturedButton=0;pressedAt=m;}
// A click counts only when the release is within 10 canvas units of the press. Non-repaint passes
// only run Draw for such a click, with Painting false, so the desk reacts without drawing
// anything.
bool released=e.type==EventType.MouseUp&&e.button==0;bool activates=released&&capturedButton==0&&(m-pressedAt).sqrMagnitude<100f;if(released)capturedButton=-1;if(!activates&&e.type!=EventType.Repaint)return;surface.Painting=e.type==EventType.Repaint;var old=GUI.matrix;GUI.matrix=Matrix4x4.TRS(origin,Quaternion.identity,new Vector3(scale,scale,1));desk.Draw(surface,m.x,m.y,activates,Time.realtimeSinceStartupAsDouble);GUI.matrix=old;if(activates)e.Use();}
void OnDestroy(){if(store!=null)store.Dispose();if(tick)Destroy(tick);}
}
/// <summary>
/// Fonts are taken from the first available OS font in each list.
/// </summary>
internal sealed class UnitySurface:Surface{readonly Dictionary<string,Color>colors=new();readonly Dictionary<int,GUIStyle>styles=new();readonly Dictionary<string,Texture2D>art=new();readonly Font body;readonly Font mono;public bool Painting;public UnitySurface(){body=Font.CreateDynamicFontFromOSFont(new[]{"Segoe UI","Helvetica Neue","Arial","DejaVu Sans"},24);mono=Font.CreateDynamicFontFromOSFont(new[]{"Consolas","Menlo","DejaVu Sans Mono","Courier New"},18);art["Depot"]=Resources.Load<Texture2D>("Depot");art["Festival"]=Resources.Load<Texture2D>("Festival");}
/// <summary>
/// Each hex string, given without '#', is parsed once and then served from the cache.
/// </summary>
Color C(string hex){Color c;if(!colors.TryGetValue(hex,out c)){ColorUtility.TryParseHtmlString("#"+hex,out c);colors[hex]=c;}return c;}
public override void Fill(int x,int y,int w,int h,string color){if(!Painting)return;var old=GUI.color;GUI.color=C(color);GUI.DrawTexture(new Rect(x,y,w,h),Texture2D.whiteTexture);GUI.color=old;}
/// <summary>
/// Packs size, face, align and wrap into one style key. For example, size 18 with face and align at
/// 0 and wrap true gives 577.
/// </summary>
public override void Text(string v,int x,int y,int w,int h,int size,string color,Face face,Align align,bool wrap){if(!Painting)return;int key=size*32+(int)face*8+(int)align*2+(wrap?1:0);GUIStyle s;if(!styles.TryGetValue(key,out s)){s=new GUIStyle{font=face==Face.Mono?mono:body,fontSize=size,fontStyle=face==Face.Bold?FontStyle.Bold:FontStyle.Normal,alignment=align==Align.Right?TextAnchor.MiddleRight:align==Align.Center?TextAnchor.MiddleCenter:TextAnchor.MiddleLeft,wordWrap=wrap,clipping=TextClipping.Clip,richText=false};styles[key]=s;}s.normal.textColor=C(color);GUI.Label(new Rect(x,y,w,h),v,s);}
/// <summary>
/// Draws only when the loaded texture exists, scaled to fit the rectangle.
/// </summary>
public override void Art(string name,int x,int y,int w,int h){if(Painting&&art[name])GUI.DrawTexture(new Rect(x,y,w,h),art[name],ScaleMode.ScaleToFit);}
}
/// <summary>
/// A drawing target in canvas units that Desk draws through.
/// </summary>
public abstract class Surface{public abstract void Fill(int x,int y,int w,int h,string color);public abstract void Text(string value,int x,int y,int w,int h,int size,string color,Face face,Align align,bool wrap);public abstract void Art(string name,int x,int y,int w,int h);}
}
