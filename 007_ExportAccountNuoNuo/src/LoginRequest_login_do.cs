/*
 * Plain data holder for a login request: caller-set credentials plus fixed defaults for the
 * redirect, jump URL and source fields.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ExportAccountNuoNuo
{
    class LoginRequest_login_do
    {
        public String username;
        public String password;
        public String vcode;
        public String redirect = "dzcloud";
        /// <summary>
        /// Already percent-encoded, so encoding it again would turn each % into %25.
        /// </summary>
        public String jumpurl = "https%3A%2F%2Fcloud.nuonuo.com%2Fagent.html";
        public String redirecturl = "dzcloud";
        public String source = "PC";
    }
}
