/*
 * Finds the object-model config child under a controller's object and hands out its property
 * handles. Every accessor returns null when no such child was found.
 */
using Grid;

namespace Melnoro.Model.KP.Controllers
{
	public class ObjectModelConfigProperties
	{
		private readonly IObjectBase _object;

		public ObjectModelConfigProperties(IObjectBase controller)
		{
			// The lookup runs once, so a child added later is not picked up.
			_object = controller.ChildOfType(ObjectConsts.MelnoroObjectModelConfig);
		}

		public IPropertyBase Activity
		{
			get
			{
				return _object?[PropertyType.Activity];
			}
		}

		public IPropertyBase UseBypassSwitch
		{
			get
			{
				return _object?[PropertyType.UseBypassSwitch];
			}
		}

		public IPropertyBase MaskParameters
		{
			get
			{
				return _object?[PropertyType.MaskParameters];
			}
		}

		public IPropertyBase MaskParameters2
		{
			get
			{
				return _object?[PropertyType.MaskParameters2];
			}
		}

		public IObjectBase ConfigObject
		{
			get { return _object; }
		}
	}
}
