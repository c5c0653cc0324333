/*
 * Login request with usuario and password strings, both null until set.
 */
namespace ModuloDescargas.Models.DTOS
{
    public class MdloginDto
    {
        public string usuario { get; set; }
        public string password { get; set; }

        public MdloginDto() { }
        public MdloginDto(string usuario, string password)
        {
            this.usuario = usuario;
            this.password = password;
        }
    }
}
