/*
 * Maps a server configuration object's properties by PropertyType: eight IP address slots, four
 * TCP port slots and a mode. Each accessor is expression-bodied, so the lookup runs again on every
 * read. With a null object, each accessor returns null through ?. instead of throwing.
 */
using Grid;

namespace Melnoro.Model.KP.Controllers
{
    public class ServerConfigProperties
    {
        private readonly IObjectBase _serverObject;

        public ServerConfigProperties(IObjectBase @object)
        {
            _serverObject = @object;
        }

        /// <summary>
        /// The first slot uses the plain IPAddress key; the later slots use the numbered keys
        /// IPAddress2 through IPAddress8.
        /// </summary>
        public IPropertyBase IPAddress => _serverObject?[PropertyType.IPAddress];   //IP адрес (ObjectConsts.ServerConfig)
        public IPropertyBase IPAddress2 => _serverObject?[PropertyType.IPAddress2]; // IP-адрес 2 (ObjectConsts.ServerConfig)
        public IPropertyBase IPAddress3 => _serverObject?[PropertyType.IPAddress3]; // IP-адрес 3 (ObjectConsts.ServerConfig)
        public IPropertyBase IPAddress4 => _serverObject?[PropertyType.IPAddress4]; // IP-адрес 4 (ObjectConsts.ServerConfig)
        public IPropertyBase IPAddress5 => _serverObject?[PropertyType.IPAddress5]; // IP-адрес 5 (ObjectConsts.ServerConfig)
        public IPropertyBase IPAddress6 => _serverObject?[PropertyType.IPAddress6]; // IP-адрес 6 (ObjectConsts.ServerConfig)
        public IPropertyBase IPAddress7 => _serverObject?[PropertyType.IPAddress7]; // IP-адрес 7 (ObjectConsts.ServerConfig)
        public IPropertyBase IPAddress8 => _serverObject?[PropertyType.IPAddress8]; // IP-адрес 8 (ObjectConsts.ServerConfig)

        //IP port
        public IPropertyBase TCPIPPort => _serverObject?[PropertyType.TCPIPPort]; // Порт TCP/IP  (ObjectConsts.ServerConfig)
        /// <summary>
        /// Ports follow the same pattern: the plain TCPIPPort key first, then TCPIPPort2 through
        /// TCPIPPort4.
        /// </summary>
        public IPropertyBase TCPIPPort2 => _serverObject?[PropertyType.TCPIPPort2]; // Порт Обмена 2 (ObjectConsts.ServerConfig)
        public IPropertyBase TCPIPPort3 => _serverObject?[PropertyType.TCPIPPort3]; // Порт Обмена 3 (ObjectConsts.ServerConfig)
        public IPropertyBase TCPIPPort4 => _serverObject?[PropertyType.TCPIPPort4]; // Порт Обмена 4 (ObjectConsts.ServerConfig)

        public IPropertyBase Mode => _serverObject?[PropertyType.Mode]; // Режим Сервера (ObjectConsts.ServerConfig)

        /// <summary>
        /// The wrapped server object, exposed so that callers can reach the node itself.
        /// </summary>
        public IObjectBase ConfigObject => _serverObject;
    }
}
