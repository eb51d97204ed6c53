/*
 * Keeps up to three blood spheres orbiting the affected unit, adding one on each application, and
 * links them to the unit with line effects once all three are present. While linked, DoBloodReturn
 * flies them to the sender as healing and DoBloodEye drives them into the unit for damage over
 * time; otherwise the link drops after 4 seconds or when the sender dies. Update turns a shared
 * angle and passes it to each sphere, which moves along its orbit and runs its own timers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class BuffBloodSphere : BuffBase
	{
		/// <summary>
		/// One orbit slot, whose state says whether it is empty (Slot), shown (New), linked
		/// (Connected) or diving into the unit (BloodEye).
		/// </summary>
		public class Sphere
		{
			public enum EState
			{
				Slot, //!< 0
				New, //!< 1
				Connected, //!< 2
				BloodEye, //!< 3
				BloodReturn, //!< 4
			}

			protected PP.PhantomParticle _effect;
			protected PP.PhantomParticle _connect;
			protected PP.PhantomParticle _return;
			protected UnitController _controller;
			protected BuffBloodSphere _owner;
			protected float _appearTime;
			protected float _eyeTime;
			protected EState _state;
			/// <summary>
			/// Stamp taken from the owner's add counter; the lowest stamp marks the oldest sphere
			/// for replacement.
			/// </summary>
			public int MyIndex;

			protected bool _eyeActivated;

			public Sphere(UnitController controller, BuffBloodSphere owner)
			{
				_controller = controller;
				_owner = owner;

				_state = EState.Slot;
			}

			public int Index
			{
				// Position in the owner's list, which picks the orbit angle and which sphere deals
				// the BloodEye damage.
				get { return _owner._sphereList.IndexOf(this); }
			}

			public EState State
			{
				get { return _state; }
			}

			public float Radius
			{
				get { return _controller.RVO.radius + 3f; }
			}

			public void OnRemove()
			{
				if (_effect != null)
				{
					GameTool.ReleaseEffectAt("eft_blood_ball_sphere_remove|Skill32", _effect.transform.position);
					_effect.StopSmoothly(.2f);
				}
				if (_connect != null)
				{
					_connect.Stop();
				}

				_state = EState.Slot;
				_appearTime = 0f;
			}

			public void OnNew(float curRot)
			{
				_effect = ResourceCache.Pool.GetObject("eft_blood_ball_sphere|Skill32", true).GetComponent<PP.PhantomParticle>();
				_effect.transform.position = GetPosition(curRot);
				_effect.Reset();

				_state = EState.New;
			}

			public void OnConnect()
			{
				_connect = ResourceCache.Pool.GetObject("eft_blood_ball_connect|Skill32", true).GetComponent<PP.PhantomParticle>();
				_connect.transform.position = _effect.transform.position;
				_connect.transform.LookAt(_controller.Visual.CenterSlot.position);
				_connect.Reset();

				PP.PPLayer layer = _connect.GetLayer("line");
				// Stretches the line sprite to the distance from sphere to unit centre, so 4 units
				// apart gives height 4.
				layer.RendererData.SpriteHeight.ConstValue = (_connect.transform.position - _controller.Visual.CenterSlot.position).magnitude;

				_state = EState.Connected;
			}

			public void OnDisconnect()
			{
				_connect.StopSmoothly(.2f);
				_effect.StopSmoothly(.2f);
				GameTool.ReleaseEffectAt("eft_blood_ball_sphere_disconnect|Skill32", _effect.transform.position);

				_state = EState.Slot;
				_appearTime = 0f;
			}

			public void OnBloodReturn(int hp)
			{
				_connect.Stop();
				_effect.Stop();

				_return = ResourceCache.Pool.GetObject("eft_blood_ball_return|Skill32", true).GetComponent<PP.PhantomParticle>();
				_return.transform.position = _effect.transform.position;
				_return.Reset();

				PP.PPLayer layer = _return.GetLayer("parent");
				PP.NodeModifierData gravity = layer.GetModifier(PP.NodeModifierData.EType.Gravity);
				gravity.GravityGoal = _owner.Sender.Visual.CenterSlot;
				PP.PPCollisionData cData = layer.CollisionData;
				cData.CollisionTarget = _owner.Sender.Visual.CenterSlot;
				// The effect comes from the pool, so earlier listeners are cleared before this
				// sphere's heal is attached.
				cData.CollisionEvent.RemoveAllListeners();
				cData.CollisionEvent.AddListener(param =>
				{
					// The heal lands only when the effect reaches the sender; a sender that died
					// in flight gets nothing.
					if (_owner.Sender.IsDead == true)
					{
						return;
					}

					_owner.Sender.AddHP(_controller, "Skill32", hp);
					GameTool.ReleaseEffectAt("eft_bloodreturn_exp|Skill32", _owner.Sender.Visual.CenterSlot.position);
				});

				_appearTime = 0f;
				_state = EState.Slot;
			}

			public void OnBloodEye()
			{
				_eyeTime = 0f;
				_state = EState.BloodEye;
				_eyeActivated = false;
			}

			private void UpdateBloodEye()
			{
				_eyeTime += Time.deltaTime;
				// Reaches 1 after 0.1 seconds; each frame lerps from the current position, so at
				// 0.05 s the sphere covers half the remaining distance.
				float lerpVal = _eyeTime / 0.1f;

				if (_eyeActivated == false)
				{
					var newPos = Vector3.Lerp(_effect.transform.position, _controller.Visual.CenterSlot.position, lerpVal);
					_effect.transform.position = newPos;

					_connect.transform.position = _effect.transform.position;
					_connect.transform.LookAt(_controller.Visual.CenterSlot.position);
					PP.PPLayer layer = _connect.GetLayer("line");
					layer.RendererData.SpriteHeight.ConstValue = (_connect.transform.position - _controller.Visual.CenterSlot.position).magnitude;

					if (lerpVal >= 1f)
					{
						if (Index == 0)
						{
							// Only the first sphere hurts: the sender's Skill34 damage against
							// this unit times param2 over 2 seconds, e.g. 100 with param2 0.5
							// gives 50.
							int targetDamage = _owner.Sender.Data.SkillMgr.GetSkillData("Skill34").CalculateDamage(_controller);
							_controller.HurtContinuous(_owner.Sender, (int)(targetDamage * _owner.Data.param2), 2f, "eft_black_eye|Skill32");

							_connect.Stop();
							_effect.Stop();
						}
						else
						{
							_connect.Stop();
							_effect.Stop();
						}

						_eyeActivated = true;
					}
				}

				// The slot stays busy for 2 seconds after the dive begins, which keeps AddSphere
				// blocked meanwhile.
				if (_eyeTime > 2f)
				{
					_appearTime = 0f;
					_state = EState.Slot;
				}
			}

			private Vector3 GetPosition(float curRot)
			{
				Vector3 pos = Vector3.zero;
				// Spreads the spheres 120 degrees apart at Radius: index 0 along forward (0°),
				// index 1 at right plus 30 (120°), index 2 at left minus 30 (240°), all turned by
				// curRot.
				if (Index == 0)
				{
					pos = _controller.Visual.CenterSlot.position + Quaternion.Euler(0f, curRot, 0f) * _controller.Visual.transform.forward * Radius;
				}
				else if (Index == 1)
				{
					Vector3 vZ30 = Quaternion.Euler(0f, curRot, 0f) * Quaternion.Euler(0f, 30f, 0f) * _controller.Visual.transform.right;
					pos = _controller.Visual.CenterSlot.position + vZ30 * Radius;
				}
				else
				{
					Vector3 vN30 = Quaternion.Euler(0f, curRot, 0f) * Quaternion.Euler(0f, -30f, 0f) * -_controller.Visual.transform.right;
					pos = _controller.Visual.CenterSlot.position + vN30 * Radius;
				}
				return pos;
			}

			public void Update(float curRot)
			{
				if (_state == EState.Slot)
				{
					return;
				}

				if (_state == EState.BloodEye)
				{
					UpdateBloodEye();
					return;
				}

				_effect.transform.position = GetPosition(curRot);

				if (_state == EState.New)
				{
					_appearTime += Time.deltaTime;
					// A shown sphere vanishes after 4 seconds unless the slots fill and link
					// first.
					if (_appearTime > 4f)
					{
						OnRemove();
					}
				}
				else if (_state == EState.Connected)
				{
					//! connected
					_connect.transform.position = _effect.transform.position;
					_connect.transform.LookAt(_controller.Visual.CenterSlot.position);
				}
			}
		}

		protected float _connectedTime;
		protected float _curRot;
		/// <summary>
		/// Grows with every sphere added and is not reset in Initialize, so stamps order spheres by
		/// age.
		/// </summary>
		protected int _addedCount;

		/// <summary>
		/// Holds three spheres after Initialize; the fixed 3-step loops below rely on that count.
		/// </summary>
		public List<Sphere> _sphereList = new List<Sphere>();
		protected bool _isConnected;

		public BuffBloodSphere(UnitController uc, BuffData data, UnitController sender)
			: base(uc, data, sender)
		{
		}

		public bool IsConnected
		{
			get { return _isConnected; }
		}

		/// <summary>
		/// Links only when no slot is empty, then connects all three at once.
		/// </summary>
		private bool CheckConnect()
		{
			for (int i = 0; i < _sphereList.Count; ++i)
			{
				if (_sphereList[i].State == Sphere.EState.Slot)
				{
					return false;
				}
			}

			for (int i = 0; i < _sphereList.Count; ++i)
			{
				_sphereList[i].OnConnect();
			}
			_isConnected = true;
			return true;
		}

		public Sphere.EState State
		{
			// Sphere 0 stands for the group, since linking, blood eye and return change all three
			// together.
			get { return _sphereList[0].State; }
		}

		private void AddSphere()
		{
			// No new sphere while linked or diving; a re-application then changes nothing.
			if (_sphereList[0].State == Sphere.EState.Connected || _sphereList[0].State == Sphere.EState.BloodEye)
			{
				return;
			}

			int i;
			for (i = 0; i < _sphereList.Count; ++i)
			{
				if (_sphereList[i].State == Sphere.EState.Slot)
				{
					_sphereList[i].OnNew(_curRot);
					_sphereList[i].MyIndex = _addedCount;
					_addedCount++;

					CheckConnect();
					return;
				}
			}

			// All slots busy: the lowest stamp is replaced, e.g. stamps 3, 5, 4 replace the first;
			// ties keep the earlier index.
			int myIndex = 999999;
			int myI = 0;
			for (i = 0; i < _sphereList.Count; ++i)
			{
				if (_sphereList[i].MyIndex < myIndex)
				{
					myIndex = _sphereList[i].MyIndex;
					myI = i;
				}
			}
			_sphereList[myI].OnRemove();

			_sphereList[myI].OnNew(_curRot);
			_sphereList[myI].MyIndex = _addedCount;
			_addedCount++;

			CheckConnect();
		}

		private void DoDisconnect()
		{
			if (_isConnected == false)
			{
				return;
			}

			for (int i = 0; i < 3; ++i)
			{
				_sphereList[i].OnDisconnect();
			}

			_isConnected = false;
			_connectedTime = 0f;
		}

		public bool DoBloodReturn(int hp)
		{
			if (_isConnected == false || _sender.IsDead == true)
			{
				return false;
			}

			for (int i = 0; i < 3; ++i)
			{
				// Integer division splits the heal: hp 100 gives 33 per sphere, 99 in total.
				_sphereList[i].OnBloodReturn(hp / 3);
			}

			_isConnected = false;
			_connectedTime = 0f;

			return true;
		}

		public bool DoBloodEye()
		{
			if (_isConnected == false || _controller.IsDead == true)
			{
				return false;
			}

			for (int i = 0; i < 3; ++i)
			{
				_sphereList[i].OnBloodEye();
			}

			_isConnected = false;
			_connectedTime = 0f;

			return true;
		}

		public override void Exit()
		{
			// A link is torn down with its disconnect effects; otherwise only spheres still
			// showing are removed.
			if (_isConnected == true)
			{
				DoDisconnect();
			}
			else
			{
				for (int i = 0; i < 3; ++i)
				{
					if (_sphereList[i].State != Sphere.EState.Slot)
					{
						_sphereList[i].OnRemove();
					}
				}
			}
		}

		public override void Reset()
		{
			AddSphere();
		}

		public override void Initialize()
		{
			_sphereList.Clear();
			_curRot = 0f;
			for (int i = 0; i < 3; ++i)
			{
				_sphereList.Add(new Sphere(_controller, this));
			}

			AddSphere();
			_isConnected = false;
		}

		public override bool Update()
		{
			// The orbit turns 40 degrees per second, so after 0.5 s every sphere has moved 20
			// degrees.
			_curRot += Time.deltaTime * 40f;

			for (int i = 0; i < _sphereList.Count; ++i)
			{
				_sphereList[i].Update(_curRot);
			}

			// A dead sender breaks the link at once rather than waiting out the 4-second timeout.
			if (_sender.IsDead == true && _isConnected == true)
			{
				DoDisconnect();
				return false;
			}

			if (_isConnected == true)
			{
				_connectedTime += Time.deltaTime;
				if (_connectedTime > 4f && _isConnected == true)
				{
					_connectedTime = 0f;
					DoDisconnect();
				}
			}

			return false;
		}
	}
}
