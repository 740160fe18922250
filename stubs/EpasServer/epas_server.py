# Stands in for the EPAS notices service (HTTPS) that 010's EpasSdkNoticesService calls:
#   python3 epas_server.py <cert.pem> <key.pem> <answer.json> <log file>
# listens on 127.0.0.1 (a free port, printed), answers every GET with the answer file and appends
# "<path> <Authorization header>" to the log file.
import http.server, ssl, sys

class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        with open(sys.argv[4], "a") as log:
            log.write("%s %s\n" % (self.path, self.headers.get("Authorization", "")))
        body = open(sys.argv[3], "rb").read()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass

server = http.server.HTTPServer(("127.0.0.1", 0), Handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(sys.argv[1], sys.argv[2])
server.socket = context.wrap_socket(server.socket, server_side=True)
print(server.server_address[1], flush=True)
server.serve_forever()
