// Stand-in for msgpack-unity's MsgPack.ObjectPacker (not the real library): hands on to the MessagePack package with its contractless resolver.
using MessagePack;
using MessagePack.Resolvers;

namespace MsgPack
{
	public class ObjectPacker
	{
		public byte[] Pack(object o)
		{
			return MessagePackSerializer.Serialize(o.GetType(), o, ContractlessStandardResolver.Options);
		}

		public T Unpack<T>(byte[] buffer)
		{
			return MessagePackSerializer.Deserialize<T>(buffer, ContractlessStandardResolver.Options);
		}
	}
}
