#!/usr/bin/env python3
"""Stand-in for the VietQR service, on 127.0.0.1 only: GET <base>/banks answers the bank list in
vietqr-banks.json, and POST <base>/generate computes the EMVCo VietQR payload of the request.
Usage: python3 vietqr_server.py PORT"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

BANKS = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "vietqr-banks.json"), encoding="utf-8"))


def field(tag, value):
    return "%s%02d%s" % (tag, len(value), value) if value else ""


def crc16_ccitt(text):
    crc = 0xFFFF
    for byte in text.encode("ascii"):
        crc ^= byte << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021 if crc & 0x8000 else crc << 1) & 0xFFFF
    return "%04X" % crc


def payload(account_no, acq_id, amount):
    merchant = field("00", "A000000727") + field("01", field("00", acq_id) + field("01", account_no)) + field("02", "QRIBFTTA")
    code = (field("00", "01") + field("01", "12" if amount else "11") + field("38", merchant)
            + field("53", "704") + field("54", amount) + field("58", "VN") + "6304")
    return code + crc16_ccitt(code)


class Handler(BaseHTTPRequestHandler):
    def answer(self, body):
        data = json.dumps(body).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if not self.path.endswith("/banks"):
            return self.send_error(404)
        self.answer({"code": "00", "desc": "Get Bank list successful!", "data": BANKS})

    def do_POST(self):
        if not self.path.endswith("/generate"):
            return self.send_error(404)
        request = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        account_no, acq_id = str(request.get("accountNo") or ""), str(request.get("acqId") or "")
        if not account_no or not acq_id:
            return self.answer({"code": "11", "desc": "accountNo and acqId are required", "data": None})
        code = payload(account_no, acq_id, str(request.get("amount") or ""))
        self.answer({"code": "00", "desc": "Gen VietQR successful!", "data": {"qrCode": code, "qrDataURL": None}})


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
